using System;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// A scene picked in the inspector, kept by its name so it can be loaded at runtime. Reads as
    /// the scene name wherever a string is needed.
    /// </summary>
    [Serializable]
    public class SceneField
    {
        [SerializeField]
        private UnityEngine.Object sceneAsset;

        [SerializeField]
        private string sceneName = "";

        public string SceneName
        {
            get { return sceneName; }
        }

        public static implicit operator string(SceneField sceneField)
        {
            return sceneField != null ? sceneField.SceneName : null;
        }

        public override string ToString()
        {
            return sceneName;
        }
    }
}
