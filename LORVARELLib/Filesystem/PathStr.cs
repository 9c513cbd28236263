using System.IO;

namespace com.beltelor.LORVARELLib.Filesystem {
  public readonly partial struct PathStr {
    public readonly string path;
    PathStr(string path) { this.path = path; }

    public static PathStr a(string path) => new PathStr(path);
    public static PathStr operator /(PathStr dir, string child) => new PathStr(Path.Combine(dir.path, child));
    public static implicit operator string(PathStr p) => p.path;
    /// <summary>With forward slashes, as Unity's Resources and asset paths want.</summary>
    public string unityPath => path.Replace('\\', '/');
    public override string ToString() => path;
  }

  public static partial class BuildPaths {
    /// <summary>Resources folder that build scripts generate assets into.</summary>
    public static readonly PathStr GENERATED_RESOURCES_DIR = PathStr.a("Assets") / "Generated" / "Resources";
  }
}
