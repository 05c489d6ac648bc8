// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code. The core types are declared
// partial here so that each part of the stand-in adds its members in files of its own.
namespace UnityEngine
{
    public partial class Object { }
    public partial class Component : Object { }
    public partial class Behaviour : Component { }
    public partial class MonoBehaviour : Behaviour { }
    public sealed partial class GameObject : Object { }
    public partial class Transform : Component { }
    public sealed partial class RectTransform : Transform { }
    public partial class ScriptableObject : Object { }

    public partial struct Vector2 { public float x; public float y; }
    public partial struct Vector3 { public float x; public float y; public float z; }
    public partial struct Vector4 { public float x; public float y; public float z; public float w; }
    public partial struct Vector2Int { }
    public partial struct Vector3Int { }
    public partial struct Quaternion { public float x; public float y; public float z; public float w; }
    public partial struct Color { public float r; public float g; public float b; public float a; }
    public partial struct Color32 { public byte r; public byte g; public byte b; public byte a; }
    public partial struct Rect { }
    public partial struct Bounds { }
    public partial struct Matrix4x4 { }
}
