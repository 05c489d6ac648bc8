// TEMPORARY local scaffold, never committed.
namespace UnityEngine
{
    public partial class Object { public string name { get; set; } public static T[] FindObjectsOfType<T>() => null; }
    public partial class Component { public Transform transform => null; public GameObject gameObject => null; public T GetComponent<T>() => default; public T[] GetComponentsInChildren<T>(bool b) => null; public bool CompareTag(string t) => false; }
    public partial class Behaviour { public bool enabled { get; set; } public bool isActiveAndEnabled => true; }
    public sealed partial class GameObject { public bool activeInHierarchy => true; }
    public partial class Transform { public Vector3 position { get; set; } public Quaternion rotation { get; set; } public Vector3 forward => default; public Vector3 up => default; public Vector3 TransformPoint(Vector3 p) => p; public Vector3 InverseTransformPoint(Vector3 p) => p; }
    public static class Time { public static float time; public static float unscaledTime; public static int frameCount; }
    public static class Debug { public static void LogError(object o) {} public static void LogWarning(object o) {} }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public class Font : Object {}
    public enum FontStyle { Normal }
    public enum TextAnchor { UpperLeft, MiddleCenter }
    public enum TextAlignment { Left, Center }
}
