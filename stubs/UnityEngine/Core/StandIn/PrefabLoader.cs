// Stand-in for the Unity engine: not Unity's code. Reads the stand-in's prefab files
// (<Resources>/<path>.prefab.json) into template GameObjects (outside the scenes, no messages;
// Instantiate makes the live copies), and ScriptableObject files (<path>.asset.json).
//
// Prefab file: one object, its children nested the same way; only what the code looks up.
//   {
//     "name": "Card",                       (default: the file's name)
//     "active": true, "tag": "Untagged", "layer": 0,
//     "transform": { "localPosition": [0,0,0], "localEulerAngles": [0,0,0], "localScale": [1,1,1] },
//     "rectTransform": { "anchorMin": [0.5,0.5], "anchorMax": [0.5,0.5], "anchoredPosition": [0,0],
//                        "sizeDelta": [100,100], "pivot": [0.5,0.5] },      (makes it a RectTransform)
//     "components": [
//       { "type": "QuateVia.ui.CardView", "enabled": true,
//         "fields": { "speed": 2.5, "title": "Hello", "kind": "Big", "offset": [1,2,0],
//                     "label": { "ref": "Text/Label", "type": "Text" },
//                     "icon": { "resource": "Icons/star" } } }
//     ],
//     "children": [ { "name": "Text", "children": [ { "name": "Label", … } ] } ]
//   }
// "type" is a full or short class name. A field (or a property with a setter) takes a number,
// string, bool, an enum's name or number, an array ([x,y,z] for vectors, [r,g,b,a] for colors, or a
// list's items), an object (a [Serializable] class or struct, by field), {"ref": path} (an object of
// this prefab: path from the prefab's root, "" for the root; with "type" a component of it, else
// the field's type), {"resource": path} (Resources.Load of the field's type) or
// {"resource": mixerPath, "group": "Music"} (an AudioMixerGroup: the mixer's first group matching the
// name, as AudioMixer.FindMatchingGroups gives them) or {"fields": {…}} (an asset that is no object
// or component, e.g. a Mesh, made with those members). A UnityEvent field (a Button's "onClick", …)
// takes its persistent listeners: { "calls": [ { "target": { "ref": "Summary", "type": "Summary" },
// "method": "ClosePressed" } ] }, the target in the {"ref"} form (without "type" the GameObject), the
// method a void instance method taking nothing, with "dynamic": true the event's arguments, or with
// "argument": "text" (true/false, 2, 0.5 or an object in the {"ref"} form) that one argument; Invoke
// calls them before the runtime listeners. Serialized fields
// that the file leaves null come back as the engine makes them ("" / empty array or list / new
// [Serializable] object).
// ScriptableObject file: { "type": "QuateVia.StickerCollection", "name": "…", "fields": { … } }.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine.StandIn
{
    public static class PrefabLoader
    {
        private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private sealed class PendingFields
        {
            public object Target;
            public JsonElement Fields;
        }

        internal static GameObject LoadTemplate(string resourcePath, string file)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                {
                    return Build(doc.RootElement, Path.GetFileName(resourcePath));
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Prefab " + resourcePath + " could not be read: " + e.Message);
                return null;
            }
        }

        /// <summary>Builds a template GameObject from a prefab description (for tests too).</summary>
        public static GameObject Build(JsonElement description, string defaultName)
        {
            List<PendingFields> pending = new List<PendingFields>();
            GameObject root = BuildObject(description, defaultName, null, pending);
            foreach (PendingFields p in pending)
            {
                foreach (JsonProperty field in p.Fields.EnumerateObject())
                {
                    SetMember(p.Target, field.Name, field.Value, root);
                }
            }
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
            {
                if (!(c is Transform))
                {
                    FillNulls(c);
                }
            }
            return root;
        }

        private static GameObject BuildObject(JsonElement d, string defaultName, Transform parent, List<PendingFields> pending)
        {
            string name = GetString(d, "name") ?? defaultName;
            JsonElement rect;
            bool isRect = d.TryGetProperty("rectTransform", out rect);
            GameObject go = new GameObject(name, isRect ? new[] { typeof(RectTransform) } : null, true);
            JsonElement value;
            if (d.TryGetProperty("active", out value) && value.ValueKind == JsonValueKind.False)
            {
                go.m_ActiveSelf = false;
            }
            string tag = GetString(d, "tag");
            if (tag != null)
            {
                go.tag = tag;
            }
            if (d.TryGetProperty("layer", out value) && value.ValueKind == JsonValueKind.Number)
            {
                go.layer = value.GetInt32();
            }
            if (parent != null)
            {
                go.transform.m_Parent = parent;
                parent.m_Children.Add(go.transform);
            }
            JsonElement transform;
            if (d.TryGetProperty("transform", out transform))
            {
                foreach (JsonProperty p in transform.EnumerateObject())
                {
                    SetMember(go.transform, p.Name, p.Value, null);
                }
            }
            if (isRect && rect.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty p in rect.EnumerateObject())
                {
                    SetMember(go.transform, p.Name, p.Value, null);
                }
            }
            JsonElement components;
            if (d.TryGetProperty("components", out components))
            {
                foreach (JsonElement cd in components.EnumerateArray())
                {
                    string typeName = GetString(cd, "type");
                    Type type = TypeFinder.Find(typeName);
                    // In this stub an unknown, non-component or abstract type leaves no component
                    // at all on the object. Unity keeps a missing-script entry in the object's
                    // component list instead.
                    if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                    {
                        Debug.LogWarning("The referenced script (" + typeName + ") on prefab object '" + name + "' is missing!");
                        continue;
                    }
                    Component c;
                    if (typeof(Transform).IsAssignableFrom(type))
                    {
                        if (type == typeof(RectTransform) && !(go.transform is RectTransform))
                        {
                            Lifecycle.AddComponent(go, typeof(RectTransform));
                        }
                        c = go.transform;
                    }
                    else
                    {
                        c = go.GetComponent(type);
                        if (c == null || c.GetType() != type)
                        {
                            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                            {
                                AddRequired(go, require.m_Type0);
                                AddRequired(go, require.m_Type1);
                                AddRequired(go, require.m_Type2);
                            }
                            c = Lifecycle.CreateComponent(go, type);
                        }
                    }
                    if (cd.TryGetProperty("enabled", out value) && value.ValueKind == JsonValueKind.False && c is Behaviour)
                    {
                        ((Behaviour)c).SetEnabledSilently(false);
                    }
                    JsonElement fields;
                    if (cd.TryGetProperty("fields", out fields) && fields.ValueKind == JsonValueKind.Object)
                    {
                        pending.Add(new PendingFields { Target = c, Fields = fields });
                    }
                }
            }
            JsonElement children;
            if (d.TryGetProperty("children", out children))
            {
                foreach (JsonElement cd in children.EnumerateArray())
                {
                    BuildObject(cd, "GameObject", go.transform, pending);
                }
            }
            return go;
        }

        private static void AddRequired(GameObject go, Type type)
        {
            if (type == typeof(RectTransform) && !(go.transform is RectTransform))
            {
                Lifecycle.AddComponent(go, typeof(RectTransform));
                return;
            }
            if (type != null && !type.IsAbstract && !typeof(Transform).IsAssignableFrom(type) && go.GetComponent(type) == null)
            {
                Lifecycle.CreateComponent(go, type);
            }
        }

        internal static ScriptableObject LoadScriptableObject(string resourcePath, string file, Type asked)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                {
                    JsonElement d = doc.RootElement;
                    Type type = TypeFinder.Find(GetString(d, "type")) ?? asked;
                    if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type) || !asked.IsAssignableFrom(type))
                    {
                        return null;
                    }
                    ScriptableObject so = (ScriptableObject)ObjectCopier.NewInstance(type);
                    so.name = GetString(d, "name") ?? Path.GetFileName(resourcePath);
                    JsonElement fields;
                    if (d.TryGetProperty("fields", out fields))
                    {
                        foreach (JsonProperty p in fields.EnumerateObject())
                        {
                            SetMember(so, p.Name, p.Value, null);
                        }
                    }
                    FillNulls(so);
                    MessageMethods.Send(so, "Awake");
                    MessageMethods.Send(so, "OnEnable");
                    return so;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Asset " + resourcePath + " could not be read: " + e.Message);
                return null;
            }
        }

        // ---- values ----

        private static string GetString(JsonElement d, string name)
        {
            JsonElement v;
            return d.ValueKind == JsonValueKind.Object && d.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }

        private static void SetMember(object target, string name, JsonElement json, GameObject root)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, MemberFlags | BindingFlags.DeclaredOnly);
                if (f != null && !f.IsStatic && !f.IsLiteral)
                {
                    f.SetValue(target, Convert(json, f.FieldType, root));
                    return;
                }
                PropertyInfo p = t.GetProperty(name, MemberFlags | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
                {
                    p.SetValue(target, Convert(json, p.PropertyType, root));
                    return;
                }
            }
            Debug.LogWarning("Prefab: " + target.GetType().Name + " has no field or property '" + name + "'");
        }

        private static readonly string[] s_VectorFields = { "x", "y", "z", "w" };
        private static readonly string[] s_ColorFields = { "r", "g", "b", "a" };

        internal static object Convert(JsonElement json, Type type, GameObject root)
        {
            if (json.ValueKind == JsonValueKind.Null || json.ValueKind == JsonValueKind.Undefined)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return Convert(json, underlying, root);
            }
            if (type == typeof(string))
            {
                return json.ValueKind == JsonValueKind.String ? json.GetString() : json.GetRawText();
            }
            if (type == typeof(bool))
            {
                return json.ValueKind == JsonValueKind.True || (json.ValueKind == JsonValueKind.Number && json.GetDouble() != 0);
            }
            if (type.IsEnum)
            {
                if (json.ValueKind == JsonValueKind.String)
                {
                    return Enum.Parse(type, json.GetString().Replace('|', ','), true);
                }
                return Enum.ToObject(type, json.GetInt64());
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                double d = json.ValueKind == JsonValueKind.String ? double.Parse(json.GetString(), CultureInfo.InvariantCulture) : json.GetDouble();
                return System.Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(type) || type.IsInterface)
            {
                return ConvertReference(json, type, root);
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                List<object> items = new List<object>();
                foreach (JsonElement item in json.EnumerateArray())
                {
                    items.Add(Convert(item, element, root));
                }
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in json.EnumerateArray())
                {
                    list.Add(Convert(item, element, root));
                }
                return list;
            }
            if (typeof(Events.UnityEventBase).IsAssignableFrom(type) && json.ValueKind == JsonValueKind.Object)
            {
                return ConvertEvent(json, type, root);
            }
            object instance = ObjectCopier.NewInstance(type);
            if (json.ValueKind == JsonValueKind.Array)
            {
                string[] names = type.GetField("r") != null ? s_ColorFields : s_VectorFields;
                int i = 0;
                foreach (JsonElement item in json.EnumerateArray())
                {
                    if (i < names.Length)
                    {
                        FieldInfo f = type.GetField(names[i]);
                        if (f != null)
                        {
                            f.SetValue(instance, Convert(item, f.FieldType, root));
                        }
                    }
                    i++;
                }
                if (names == s_ColorFields && i == 3)
                {
                    FieldInfo alpha = type.GetField("a");
                    alpha.SetValue(instance, alpha.FieldType == typeof(byte) ? (object)(byte)255 : 1f);
                }
                return instance;
            }
            if (json.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty p in json.EnumerateObject())
                {
                    SetMember(instance, p.Name, p.Value, root);
                }
                return instance;
            }
            throw new FormatException("cannot read " + json.GetRawText() + " as " + type.Name);
        }

        private static object ConvertEvent(JsonElement json, Type type, GameObject root)
        {
            Events.UnityEventBase e = (Events.UnityEventBase)ObjectCopier.NewInstance(type);
            JsonElement calls;
            if (json.TryGetProperty("calls", out calls))
            {
                foreach (JsonElement call in calls.EnumerateArray())
                {
                    JsonElement value;
                    Object target = call.TryGetProperty("target", out value) ? ConvertReference(value, typeof(Object), root) as Object : null;
                    string method = GetString(call, "method") ?? string.Empty;
                    bool dynamic = call.TryGetProperty("dynamic", out value) && value.ValueKind == JsonValueKind.True;
                    object argument = call.TryGetProperty("argument", out value) ? ConvertArgument(value, root) : null;
                    if (!e.AddPersistentCall(target, method, dynamic, argument))
                    {
                        Debug.LogWarning("Prefab " + (root != null ? root.name : type.Name) + ": no method " + method + " on the target of a persistent call");
                    }
                }
            }
            return e;
        }

        /// <summary>A persistent call's fixed argument: string, bool, int (a number without a point), float, or an object.</summary>
        private static object ConvertArgument(JsonElement value, GameObject root)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    return value.GetString();
                case JsonValueKind.Number:
                    string text = value.GetRawText();
                    return text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 ? (object)value.GetInt32() : value.GetSingle();
                case JsonValueKind.Object:
                    return ConvertReference(value, typeof(Object), root);
                default:
                    return value.GetBoolean();
            }
        }

        private static object ConvertReference(JsonElement json, Type type, GameObject root)
        {
            if (json.ValueKind == JsonValueKind.String)
            {
                return ResolveResource(json.GetString(), type);
            }
            string resource = GetString(json, "resource");
            if (resource != null)
            {
                string group = GetString(json, "group");
                if (group != null)
                {
                    Audio.AudioMixer mixer = Resources.Load(resource) as Audio.AudioMixer;
                    Audio.AudioMixerGroup[] groups = mixer != null ? mixer.FindMatchingGroups(group) : null;
                    return groups != null && groups.Length > 0 ? groups[0] : null;
                }
                string typeName = GetString(json, "type");
                Type assetType = typeName != null ? (TypeFinder.Find(typeName) ?? type) : type;
                return ResolveResource(resource, assetType);
            }
            JsonElement assetFields;
            if (json.ValueKind == JsonValueKind.Object && json.TryGetProperty("fields", out assetFields)
                && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract && !type.IsInterface)
            {
                // An asset of the prefab's own (a mesh, a material): made here with its members.
                object asset = ObjectCopier.NewInstance(type);
                foreach (JsonProperty field in assetFields.EnumerateObject())
                {
                    SetMember(asset, field.Name, field.Value, root);
                }
                return asset;
            }
            JsonElement refPath;
            if (json.ValueKind == JsonValueKind.Object && json.TryGetProperty("ref", out refPath) && root != null)
            {
                string path = refPath.GetString() ?? string.Empty;
                Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
                if (t == null)
                {
                    Debug.LogWarning("Prefab " + root.name + ": no object at '" + path + "'");
                    return null;
                }
                string typeName = GetString(json, "type");
                Type wanted = typeName != null ? TypeFinder.Find(typeName) : type;
                if (wanted == null || wanted == typeof(GameObject) || wanted == typeof(Object))
                {
                    return type.IsAssignableFrom(typeof(GameObject)) ? (object)t.gameObject : t.GetComponent(type);
                }
                return t.GetComponent(wanted);
            }
            return null;
        }

        private static object ResolveResource(string path, Type type)
        {
            if (type.IsInterface)
            {
                type = typeof(Object);
            }
            return Resources.Load(path, type);
        }

        /// <summary>Serialized fields left null get what the engine's deserialization would give ([SerializeReference] ones stay null).</summary>
        internal static void FillNulls(object target)
        {
            // Only the target's own declared fields are filled here. Null fields inside nested
            // [Serializable] objects or list items read from the file stay null in the template
            // and in a loaded ScriptableObject, unlike Unity, whose deserialization gives "",
            // empty arrays or lists and new objects at every nesting level. Instantiate's copies
            // get those nested nulls filled by ObjectCopier.CopyValue.
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject)
                && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                if (t.Assembly == typeof(Object).Assembly)
                {
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(MemberFlags | BindingFlags.DeclaredOnly))
                {
                    if (ObjectCopier.IsSerialized(f) && !f.IsDefined(typeof(SerializeReference), false) && f.GetValue(target) == null)
                    {
                        object empty = ObjectCopier.EmptyValue(f.FieldType);
                        if (empty != null)
                        {
                            f.SetValue(target, empty);
                        }
                    }
                }
            }
        }
    }
}
