using QuateVia.ValtaNix.serialization;
using QuateVia.player;
using QuateVia.Protobuf.GameObject;
using UnityEngine;

namespace QuateVia.map.serialization
{
    /// <summary>
    ///     This class stores the state of the game's world, and is saved and loaded separately from the game world's scene
    ///     because state needs to be serialized and deserialized, while the scene objects do not.
    /// </summary>
    public class GameWorldState : MonoBehaviour
    {
        public bool debugLogging;

        private ProtoWorldState _state = new ProtoWorldState();

        public string SceneName
        {
            get => _state.sceneName;
            set => _state.sceneName = value;
        }

        /// <summary>
        ///     Attempt to load this WordState object from a ProtoWorldState. If no such state exists, the object is initialized
        ///     to default values, and nothing is loaded.
        /// </summary>
        public void LoadState()
        {
            byte[] bytes = null;
            // The null passed here is the fallback, so a missing setting yields null and falls
            // through to the default branch.
            bytes = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdventureState, bytes);
            // An empty array is treated like a missing save; only non-empty data is deserialized.
            if (bytes != null && bytes.Length > 0)
            {
                // Replaces the whole state object, so any values set before loading are discarded.
                _state = ProtoSerializer.DeserializeProtoObject<ProtoWorldState>(bytes);
            }
            else
            {
                // With no save, the existing state is kept and only the scene name is set to the
                // starting island.
                _state.sceneName = "Island1";
            }
        }

        /// <summary>
        ///     Save the state of this GameWorldState object as a ProtoWorldState object.
        /// </summary>
        public void SaveState()
        {
            // Writes the full state under one progress key; a later LoadState reads it back from
            // the same key.
            byte[] wsBytes = ProtoSerializer.SerializeProtoObject(_state);
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdventureState, wsBytes, DataChangeImportance.Normal);
        }

        /// <summary>
        ///     Delete any saved data regarding current world state.
        /// </summary>
        public void DeleteSave()
        {
            PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.AdventureState, DataChangeImportance.Normal);
        }
    }
}
