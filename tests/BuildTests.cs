namespace Tests {
  // Placeholder until the job tests land: the solution's assemblies load.
  public class BuildTests {
    [Fact] public void gameAssemblyLoads() => Assert.NotNull(typeof(Assets.Code.Init.Loader).Assembly);
  }
}
