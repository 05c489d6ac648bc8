using UnityEngine;

namespace QuateVia.ingame.laddergame {
    /// <summary>
    /// Inspector object to store some building block game objects for Ladder Game
    /// </summary>
    [System.Serializable]
    public class FloorResources {
        /// <summary>
        /// Prefabs assigned in the inspector and used as building blocks for ladder floors.
        /// </summary>
        public GameObject ladderResource;
        public GameObject floorResource;
        public GameObject wallLeftResource;
        public GameObject wallTopLeftResource;
        public GameObject wallRightResource;
        public GameObject wallTopRightResource;
    }
}
