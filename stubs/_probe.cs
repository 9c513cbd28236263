namespace UnityEngine { public partial class Object { } }
