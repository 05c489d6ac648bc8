using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.Serialization;

#pragma warning disable 0618

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// Some world map object which can be saved and loaded.
    /// </summary>
    [DisallowMultipleComponent]
    [SelectionBase]
    public class SaveableMapObject : IdentifiableMapObject
    {
        /// <summary>
        /// Version byte for save format.
        /// </summary>
        internal const byte SAVEABLE_OBJ_VERSION = 1;

        /// <summary>
        /// If saveable object is stationary (never moves, rotates or scales) at runtime, we don't save its transform values.
        /// </summary>
        [SerializeField][Tooltip("If saveable object is stationary (never moves, rotates or scales) at runtime, we don't save its transform values.")] protected bool isStationary = false;

        /// <summary>
        /// What is the ID of the parent saveable map object (the one this game object is parented under). Can be zero if there is no parent.
        /// </summary>
        public int parentMapObjectID { get; set; }

        /// <summary>
        /// The type of this map object
        /// </summary>
        public override MapObjectType mapObjectType { get { return MapObjectType.Saveable; } }

        /// <summary>
        /// Serialize this map object to bytes. Remember to call this in base classes! 
        /// </summary>
        /// <returns>Serialized bytes or null.</returns>
        public virtual byte[] Serialize()
        {
            // Layout: version byte, map object ID, then SaveData's fields. Deserialize reads them
            // back in this exact order, so both sides must change together.
            using (var stream = new MemoryStream())
            {
                // Disposing the writer will also dispose the MemoryStream. 
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(SAVEABLE_OBJ_VERSION);
                    writer.Write(mapObjectID);
                    SaveData(writer);
                }
                // ToArray still works after the writer has closed the stream, and it flushes all
                // written bytes first.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Deserialize some serialized bytes back to their original values. Remember to call this in base classes! 
        /// </summary>
        public virtual void Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                // Disposing the reader will also dispose the MemoryStream.
                using (var reader = new BinaryReader(stream))
                {
                    // Older or equal versions load silently; a newer version only warns and still
                    // reads with this layout.
                    int version = reader.ReadByte();
                    if (version > SAVEABLE_OBJ_VERSION)
                    {
                        Debug.LogWarning("Loading newer data version (" + typeof(SaveableMapObject).Name + "), may not work..");
                    }
                    mapObjectID = reader.ReadInt32();
                    LoadData(reader, version);
                }
            }
        }

        /// <summary>
        /// Save some basic data that applies to the whole map object. 
        /// </summary>
        protected void SaveData(BinaryWriter writer)
        {
            // Field order here must match LoadData field for field; any change shifts every later
            // read.
            writer.Write(gameObject.activeSelf);
            writer.Write(isStationary);
            // Stationary objects skip nine floats (position, rotation, scale), so the loader must
            // read the flag before deciding whether to read them.
            if (!isStationary)
            {
                MapSerialization.WriteVector3(writer, transform.position);
                MapSerialization.WriteQuaternion(writer, transform.rotation);
                MapSerialization.WriteVector3(writer, transform.localScale);
            }
            // No need to save map object id anymore, that is already serialized. 
            int parentID = 0;
            // Only a parent carrying an IdentifiableMapObject counts; any other parent is written
            // as ID zero, which means "no parent".
            if (transform.parent != null && transform.parent.GetComponent<IdentifiableMapObject>() is var parentMapObj && parentMapObj != null) {
                parentID = parentMapObj.mapObjectID;
            }
            // The parent ID is always written, even for stationary objects, because the loader
            // always reads it.
            writer.Write(parentID);
            // If object has a parent, save transform relative to parent
            if (parentID != 0 && !isStationary)
            {
                // Remember local position and rotation for later
                localPos = transform.localPosition;
                localRot = transform.localRotation;
                // Local values are written in addition to the world transform, so a child restores
                // correctly once its parent exists again.
                MapSerialization.WriteVector3(writer, localPos); 
                MapSerialization.WriteQuaternion(writer, localRot);
            }
            // Save additional data
            byte[] extraData = SaveAdditionalScriptData();
            // Null or empty script data is written as a zero marker, which ReadBytesOrNull turns
            // back into null.
            MapSerialization.WriteBytesOrZero(writer, extraData);
        }

        /// <summary>
        /// Load some basic data that applies to the whole map object. 
        /// </summary>
        protected void LoadData(BinaryReader reader, int version)
        {
            // The active flag is applied at once, before any other field is read.
            gameObject.SetActive(reader.ReadBoolean());
            isStationary = reader.ReadBoolean();
            if (!isStationary)
            {
                transform.position = MapSerialization.ReadVector3(reader);
                transform.rotation = MapSerialization.ReadQuaternion(reader);
                transform.localScale = MapSerialization.ReadVector3(reader);
            }
            // Kept so the object can be reparented, and its local transform applied, once the
            // parent has loaded.
            parentMapObjectID = reader.ReadInt32();

            // If object has a parent, load transform relative to parent
            if (parentMapObjectID != 0 && !isStationary)
            {
                // Load child local position and rotation. 
                localPos = MapSerialization.ReadVector3(reader);
                // These reads mirror SaveData's condition exactly; they must be stored here and
                // applied later in ApplyChildLocalTransform.
                localRot = MapSerialization.ReadQuaternion(reader);
            }
            // Store bytes for later parsing (we need to load parent objects first)
            extraScriptDataBytes = MapSerialization.ReadBytesOrNull(reader);
        }

        /// <summary>
        /// After load, apply child local transform if needed.
        /// We need to store them and apply them in this way, as we need to load the parents first. 
        /// </summary>
        public void ApplyChildLocalTransform()
        {
            // Stationary children have no saved local values, so they keep their own transform.
            if (parentMapObjectID != 0 && !isStationary)
            {
                transform.localPosition = this.localPos;
                transform.localRotation = this.localRot;
            }
        }

        /// <summary>
        /// Position and rotation in local space of the parent, applied after load.
        /// </summary>
        private Vector3 localPos;
        private Quaternion localRot;

        /// <summary>
        /// Holds the raw script data between LoadData and LoadSaveableScripts; it is cleared after
        /// use.
        /// </summary>
        private byte[] extraScriptDataBytes;


        #region ExtraDataSerialization

        /// <summary>
        /// Serialize the additional data of saveable scripts of this object.
        /// </summary>
        private byte[] SaveAdditionalScriptData()
        {
            //serialize:
            //ID | Length | Data

            var saveableScripts = new List<SaveableScript>();
            // Collects scripts on this object and its children, stopping at any nested
            // SaveableMapObject.
            GetSaveAbleComponents(saveableScripts, gameObject);

            if (saveableScripts == null || saveableScripts.Count <= 0) return null;

            int saveCount = 0;
            foreach (var script in saveableScripts)
            {
                if (script != null && script.NeedsToSave())
                {
                    saveCount++;
                }
            }

            // With nothing to save, null is returned and the header writes only the zero marker.
            if (saveCount <= 0) return null;

            var usedIDs = new HashSet<string>();
            using (MemoryStream ms = new MemoryStream())
            {
                // Disposing the writer disposes also the memory stream. 
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    // Count is a ushort; more than 65535 scripts would wrap the count and
                    // desynchronize the reader.
                    writer.Write((ushort)saveCount); //Ushort seems plenty, max is 65535 which shouldn't happen...
                    foreach (var script in saveableScripts)
                    {
                        if (script == null || !script.NeedsToSave()) continue;

                        try
                        {
                            var serialized = script.SerializeBytes();

                            // The ID is written before the length and data; the loader reads a
                            // string, then an int32, then the bytes.
                            writer.Write(script.ScriptSaveID);
                            if (!usedIDs.Contains(script.ScriptSaveID))
                            {
                                usedIDs.Add(script.ScriptSaveID);
                            }
                            else
                            {
                                // A duplicate ID is still written. On load both entries match the
                                // first script with that ID, so a later one is never restored.
                                Debug.LogError("Duplicate saveable script id (" + script.ScriptSaveID + ") in object " + this.gameObject.name);
                            }

                            if (serialized != null && serialized.Length > 0)
                            {
                                writer.Write(serialized.Length);
                                writer.Write(serialized);
                            }
                            else
                            {
                                // Zero length means no data; the loader skips these entries
                                // without calling DeserializeBytes.
                                writer.Write(0);
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("Error while serializing script '" + script.ScriptSaveID + "': " + ex.Message);
                            Debug.LogException(ex);
                            // Rethrowing aborts the whole object's save rather than writing a
                            // partial record.
                            throw ex;
                        }
                    }

                    if (ms.Length > 0)
                    {
                        return ms.ToArray();
                    }
                }
            }

            return null;
        }

        private void GetSaveAbleComponents(List<SaveableScript> list, GameObject o)
        {
            var otherSaveMapObject = o.GetComponent<SaveableMapObject>();
            // A nested SaveableMapObject saves its own subtree, so its scripts are left out of
            // this one.
            if (otherSaveMapObject != null && otherSaveMapObject != this)
            {
                //If we found a new saveable map object, than it belongs to someone else, so we are done.
                return;
            }

            var scripts = o.GetComponents<SaveableScript>();
            list.AddRange(scripts);
            var t = o.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                GetSaveAbleComponents(list, t.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Call only after parents are loaded; extraScriptDataBytes is set only by LoadData.
        /// </summary>
        internal void LoadSaveableScripts()
        {
            LoadAdditionalScriptData(extraScriptDataBytes);
            extraScriptDataBytes = null;
        }

        private void LoadAdditionalScriptData(byte[] bytes)
        {
            if (bytes == null || bytes.Length <= 0) return;

            var saveableScripts = new List<SaveableScript>();
            GetSaveAbleComponents(saveableScripts, gameObject);

            // With no scripts found, the data is dropped unread.
            if (saveableScripts == null || saveableScripts.Count <= 0) return;

            using (MemoryStream ms = new MemoryStream(bytes))
            {

                // Disposing reader also disposes the memory stream. 
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    var scriptsToLoad = reader.ReadUInt16();
                    for (int i = 0; i < scriptsToLoad; i++)
                    {
                        var saveId = reader.ReadString();
                        var datalength = reader.ReadInt32();

                        byte[] scriptBytes = null;
                        if (datalength > 0)
                        {
                            scriptBytes = reader.ReadBytes(datalength);
                        } 
                        else
                        {
                            // Skipping is safe here because a zero length means no data bytes
                            // follow.
                            continue;   //Has no data to deserialize.
                        }

                        bool found = false;                 
                        for (int j = 0; j < saveableScripts.Count; j++)
                        {
                            var script = saveableScripts[j];
                            if (script == null) continue;

                            // Matching is by ID, not position, so scripts may be reordered or
                            // added between saves.
                            if (saveId.Equals(script.ScriptSaveID))
                            {
                                script.DeserializeBytes(scriptBytes);
                                found = true;
                                break;
                            }
                        }

                        if (!found && Game.IsDebugBuild)
                        {
                            Debug.LogWarning("Could not find saveable script with ID '" + saveId + "', while deserializing " + this.gameObject.name);
                        }
                    }
                }
            }

        }
        #endregion
    }

    /// <summary>
    /// A script on an object inside an Saveable Map Object, that can serialize itself to and from bytes. 
    /// </summary>
    public abstract class SaveableScript : MonoBehaviour
    {
        /// <summary>
        /// An ID to identfy this type, can be any string, except empty. Needs to be unique only inside the parent Map Object. 
        /// Meaning in the save file, in the same parent, all IDs are different.
        /// </summary>
        [SerializeField]
        protected string scriptSaveID;

        /// <summary>
        /// The ID of this script, to identify it in the save file. 
        /// </summary>
        public string ScriptSaveID { get { return scriptSaveID; } }

        /// <summary>
        /// Call when saving. Override for custom stuff. 
        /// </summary>
        public virtual bool NeedsToSave()
        {
            return true; //Currently save always, even if the script has no actual data or isn't even active.
        }

        /// <summary>
        /// Serialize your script variables to bytes in this method. Bytes can be empty.
        /// </summary>
        /// <returns>Serialized bytes of your preferred layout.</returns>
        public abstract byte[] SerializeBytes();

        /// <summary>
        /// Deserialize your variables back to their values in this. 
        /// </summary>
        /// <param name="bytes">The serialized data to turn back to values.</param>
        public abstract void DeserializeBytes(byte[] bytes);



    }
}
