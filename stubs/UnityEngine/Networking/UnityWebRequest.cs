// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest and UnityEngine.WWWForm, sending through System.Net.Http.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
  public partial class WWWForm {
    readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
    public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    internal byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""))));
  }
}

namespace UnityEngine.Networking {
  public partial class DownloadHandler {
    internal byte[] data;
    public string text => data == null ? "" : Encoding.UTF8.GetString(data);
  }

  // The answer arrives on the main thread at a frame (EngineHost.step). file:// URLs are read from disk.
  public partial class UnityWebRequest {
    static readonly HttpClient http = new HttpClient();
    readonly string url, method;
    byte[] body;
    string contentType;

    UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
    public DownloadHandler downloadHandler { get; } = new DownloadHandler();
    public string error { get; private set; }
    public long responseCode { get; private set; }
    public bool isNetworkError { get; private set; }
    public bool isHttpError => responseCode >= 400;

    public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");
    public static UnityWebRequest Post(string uri, WWWForm formData) =>
      new UnityWebRequest(uri, "POST") { body = formData.data, contentType = "application/x-www-form-urlencoded" };

    public AsyncOperation SendWebRequest() {
      var op = new AsyncOperation();
      Task.Run(async () => {
        long code = 0; byte[] bytes = null; string err = null;
        try {
          var uri = new Uri(url);
          if (uri.IsFile) { bytes = File.ReadAllBytes(uri.LocalPath); code = 200; }
          else {
            using var req = new HttpRequestMessage(new HttpMethod(method), uri);
            if (body != null) { req.Content = new ByteArrayContent(body); req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType); }
            // HttpClient's default 100-second timeout applies and ends as "Request timeout", while
            // a Unity request has no timeout unless one is set.
            using var resp = await http.SendAsync(req);
            code = (long)resp.StatusCode;
            bytes = await resp.Content.ReadAsByteArrayAsync();
            if (code >= 400) err = $"HTTP/1.1 {code} {resp.ReasonPhrase}";
          }
        } catch (OperationCanceledException) { err = "Request timeout"; }
        catch (FileNotFoundException) { err = "Cannot connect to destination host"; }
        catch (DirectoryNotFoundException) { err = "Cannot connect to destination host"; }
        catch (Exception e) { err = "Cannot connect to destination host: " + e.Message; }
        EngineHost.runNextFrame(() => {
          responseCode = code;
          downloadHandler.data = bytes;
          error = err;
          isNetworkError = err != null && code == 0;
          op.finish();
        });
      });
      return op;
    }
  }
}
