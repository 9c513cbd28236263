// Stands in for the Play licensing service (com.google.android.vending.licensing.*): it always refuses.
using System;
using UnityEngine;

namespace AndroidStandIns {
  // ILicensingService$Stub
  public partial class LicensingServiceStub {
    public static LicensingService asInterface(object binder) => binder as LicensingService;
  }

  public partial class LicensingService {
    public const string ACTION = "com.android.vending.licensing.ILicensingService";
    public const int NOT_LICENSED = 1;

    // Answers NOT_LICENSED, with a signature that verifies against no key.
    public virtual void checkLicense(long nonce, string packageName, LicenseResultListener listener) =>
      EngineHost.runNextFrame(() => listener.verifyLicense(
        NOT_LICENSED,
        $"{NOT_LICENSED}|{nonce}|{packageName}|{AndroidDevice.versionCode}||{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}",
        Convert.ToBase64String(new byte[256])
      ));
  }

  // com.google.android.vending.licensing.ResultListener: hands the answer to the C# proxy.
  public partial class LicenseResultListener {
    readonly AndroidJavaProxy proxy;
    public LicenseResultListener(AndroidJavaProxy proxy) { this.proxy = proxy; }
    public void verifyLicense(int responseCode, string signedData, string signature) =>
      proxy.Invoke("verifyLicense", new object[] { responseCode, signedData, signature });
  }
}
