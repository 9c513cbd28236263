namespace com.beltelor.LORVARELLib.Android.Bindings.android.os {
  public static partial class EnvironmentExts {
    // A type named Environment would clash with System.Environment in files importing both, so
    // android.os.Environment's calls are added to System.Environment instead.
    extension(System.Environment) {
      public static java.io.File getExternalStoragePublicDirectoryDownloads() {
        var env = Droid.javaClass("android.os.Environment");
        return new java.io.File(Droid.csjo(env, "getExternalStoragePublicDirectory", env.GetStatic<string>("DIRECTORY_DOWNLOADS")));
      }
    }
  }
}
