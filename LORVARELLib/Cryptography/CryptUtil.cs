using System.Security.Cryptography;

namespace com.beltelor.Cryptography {
  public static partial class CryptUtil {
    /// <summary>
    /// Checks an RSA-2048 signature over data (SHA1withRSA, PKCS#1 v1.5). publicKey is an X.509
    /// SubjectPublicKeyInfo. False on any bad input.
    /// </summary>
    public static bool VerifySignature_2048_Bit_PKCS1_v1_5(byte[] data, byte[] signature, byte[] publicKey) {
      if (data == null || signature == null || publicKey == null) return false;
      try {
        using (var rsa = RSA.Create()) {
          rsa.ImportSubjectPublicKeyInfo(publicKey, out var read);
          if (read != publicKey.Length || rsa.KeySize != 2048) return false;
          return rsa.VerifyData(data, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
        }
      }
      catch (CryptographicException) { return false; }
      catch (ArgumentException) { return false; }
    }
  }
}
