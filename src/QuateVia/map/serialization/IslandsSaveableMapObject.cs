/*
 * Saves and restores a map object's name, ID, active flag, local transform and parent ID through a
 * protobuf object, along with the bytes of every attached IslandsSaveableScript. Serialize builds
 * the proto with GetProtoGameObject, which appends script data through SetAdditionalScriptData.
 * Deserialize reverses this through LoadProtoGameObject and LoadAdditionalScriptData. Script data
 * is a sequence of name, length and bytes records, matched back to scripts by their type name.
 */
using System.IO;
using QuateVia.ValtaNix.serialization;
using QuateVia.Protobuf.GameObject;
using UnityEngine;

namespace QuateVia.map.serialization
{
    [DisallowMultipleComponent]
    public class IslandsSaveableMapObject : IslandsIdentifiableMapObject
    {
        private const byte VERSION = 1;

        public int parentSceneObjectID { get; set; }

        public override MapObjectType mapObjectType => MapObjectType.Saveable;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        ///     Creates ProtoGameMapObject that can be serialized/deserialized for saving/loading.
        /// </summary>
        /// <returns>Serialized data of the protobuf object.</returns>
        public virtual byte[] Serialize()
        {
            // GameMapObject
            var protoGameObject = GetProtoGameObject();

            // Serialize
            return ProtoSerializer.SerializeProtoObject(protoGameObject);
        }

        public void Deserialize(byte[] bytes)
        {
            // Load
            var protoGameObject = ProtoSerializer.DeserializeProtoObject<ProtoGameObject>(bytes);
            LoadProtoGameObject(protoGameObject);
        }

        /// <summary>
        /// Subclasses can pass in their own derived proto so these base fields are filled into it.
        /// When null is passed, a fresh ProtoGameObject is created.
        /// </summary>
        protected virtual ProtoGameObject GetProtoGameObject(ProtoGameObject data = null)
        {
            if (data == null)
                data = new ProtoGameObject();

            // GameMapObject
            data.name = name;
            data.objectSceneID = sceneObjectID;
            data.isActive = gameObject.activeSelf;
            data.position = ProtoConversion.Vec3ToProto(transform.localPosition);
            data.rotation = ProtoConversion.QuaternionToProto(transform.localRotation);
            data.scale = ProtoConversion.Vec3ToProto(transform.localScale);
            // The parent ID stays zero when there is no parent, or when the parent has no
            // IslandsIdentifiableMapObject.
            int parentId = 0;
            if (transform.parent != null)
            {
                var parentObj = transform.parent.GetComponent<IslandsIdentifiableMapObject>();
                if (parentObj != null) parentId = parentObj.sceneObjectID;
            }
            data.parentGameObjectSceneID = parentId;


            SetAdditionalScriptData(data);

            return data;
        }

        /// <summary>
        /// Each record is the script type's full name as a length-prefixed string, then an Int32
        /// byte count, then the bytes. LoadAdditionalScriptData reads exactly this layout, so the
        /// two methods must change together.
        /// </summary>
        private void SetAdditionalScriptData(ProtoGameObject data)
        {
            var scripts = GetComponents<IslandsSaveableScript>();

            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    foreach (var script in scripts)
                    {
                        byte[] sData = script.SerializeBytes();

                        writer.Write(script.GetType().ToString()); // Name
                        writer.Write(sData.Length); // Length
                        writer.Write(sData); // The actual data
                    }
                    // With no saveable scripts nothing is written, so additionalDataBytes is left
                    // as it was instead of being set to an empty array.
                    if (stream.Length > 0)
                        data.additionalDataBytes = stream.ToArray();
                }
            }
        }

        protected virtual void LoadProtoGameObject(ProtoGameObject data)
        {
            name = data.name;
            sceneObjectID = data.objectSceneID;
            // Activating the object here can trigger its enable callbacks before the transform and
            // script data below are restored.
            gameObject.SetActive(data.isActive);
            transform.localPosition = ProtoConversion.ProtoToVec3(data.position);
            transform.localRotation = ProtoConversion.ProtoToQuaternion(data.rotation);
            transform.localScale = ProtoConversion.ProtoToVec3(data.scale);
            // Only the parent ID is kept; the transform is not reparented here.
            parentSceneObjectID = data.parentGameObjectSceneID;
            LoadAdditionalScriptData(data.additionalDataBytes);
        }

        private void LoadAdditionalScriptData(byte[] bytes)
        {
            // Null or empty data means no script records were saved.
            if (bytes == null || bytes.Length <= 0) return;

            var scripts = GetComponents<IslandsSaveableScript>();
            using (var stream = new MemoryStream(bytes, 0, bytes.Length))
            using (var reader = new BinaryReader(stream))
            {
                // Each pass reads one name, length and bytes record in the order
                // SetAdditionalScriptData wrote it.
                while (stream.Position < stream.Length)
                {
                    string name = reader.ReadString();
                    int dataLength = reader.ReadInt32();
                    byte[] sData = reader.ReadBytes(dataLength);
                    bool found = false;
                    // The first script whose type name matches takes the record. A record with no
                    // match is read past and dropped.
                    for (var i = 0; i < scripts.Length && !found; i++)
                    {
                        var script = scripts[i];
                        if (name == script.GetType().ToString())
                        {
                            script.DeserializeBytes(sData);
                            found = true;
                        }
                    }
                    // Unmatched records are reported only in debug builds.
                    if (!found && Game.IsDebugBuild)
                        Debug.LogWarning("Could not find script " + name);
                }
            }
        }
    }

    /// <summary>
    ///     Derive a script from this class to have its data saved and loaded together with the map object it is attached
    ///     to.
    /// </summary>
    public abstract class IslandsSaveableScript : MonoBehaviour
    {
        /// <summary>
        /// The owning map object stores the returned bytes as they are and later passes them to
        /// DeserializeBytes on the script with the same type name.
        /// </summary>
        public abstract byte[] SerializeBytes();
        public abstract void DeserializeBytes(byte[] bytes);
    }
}
