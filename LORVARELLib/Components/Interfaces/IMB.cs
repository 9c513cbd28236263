namespace com.beltelor.LORVARELLib.Components.Interfaces {
  // Unity messages made explicit, so implementing classes declare them as public methods.
  public interface IMB_Awake { void Awake(); }
  public interface IMB_Start { void Start(); }
  public interface IMB_OnEnable { void OnEnable(); }
  public interface IMB_OnValidate { void OnValidate(); }
}
