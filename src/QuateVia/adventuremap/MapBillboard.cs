/*
 * Makes a map sprite face the camera, spins an optional child, and places a blob shadow on the
 * terrain below it. The component registers with MapBillboardManager when it starts or is enabled
 * and unregisters when disabled. IsVisible shows or hides the billboard and shadow together, and
 * UpdateBillboard applies camera facing and rotation using a camera and frame time from its
 * caller.
 */
using QuateVia.adventuremap;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class MapBillboard : MonoBehaviour
    {
        public Transform billboard;
        public Transform autoRotated;
        [Header("Blob shadow")]
        public SpriteRenderer shadow;
        [SerializeField] private Vector3 autoRotationSpeed = Vector3.zero;

        [SerializeField] private LayerMask terrainLayer = default;
        [SerializeField] private float shadowOffset = 0.1f;

        public float cullingRadius = 2.5f;

        private bool _isVisible = true;
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                // Assigning the current value does nothing, so the GameObjects are toggled only on
                // a real change.
                if (_isVisible == value)
                {
                    return;
                }
                _isVisible = value;
                if (billboard != null)
                {
                    billboard.gameObject.SetActive(value);
                }
                if (shadow != null)
                {
                    shadow.gameObject.SetActive(value);
                }
            }
        }

        private void Awake()
        {
            if (autoRotated != null)
            {
                // A random starting angle keeps several auto-rotated objects from spinning in
                // step.
                autoRotated.Rotate(autoRotationSpeed * Random.value);
            }
        }

        private void Start()
        {
            if (MapBillboardManager.HasInstance)
            {
                MapBillboardManager.Instance.RegisterBillboard(this);
            }

            if (shadow != null)
            {
                Vector3 pos, normal;
                int overlay;
                // Probes from 3 units above the object. On a hit, the shadow sits shadowOffset
                // along the surface normal and faces along it. Otherwise the shadow is disabled.
                // This runs once in Start, so the shadow does not follow later movement.
                if (PlaceOnTerrain.GetTerrainPlacement(transform.position + new Vector3(0, 3f, 0), out pos, out normal, out overlay, terrainLayer, 0.5f))
                {
                    shadow.enabled = true;
                    shadow.transform.position = pos + normal * shadowOffset;
                    shadow.transform.forward = normal;
                }
                else
                {
                    shadow.enabled = false;
                }
            }
        }

        void OnEnable()
        {
            if (MapBillboardManager.HasInstance)
            {
                MapBillboardManager.Instance.RegisterBillboard(this);
            }
        }

        void OnDisable()
        {
            if (MapBillboardManager.HasInstance)
            {
                MapBillboardManager.Instance.UnregisterBillboard(this);
            }
        }

        internal void UpdateBillboard(Camera mainCam, float deltaTime)
        {
            if (billboard != null)
            {
                // Copying the camera's forward instead of looking at the camera keeps every
                // billboard parallel to the view plane.
                billboard.forward = mainCam.transform.forward;
            }
            if (autoRotated != null)
            {
                autoRotated.Rotate(autoRotationSpeed * deltaTime);
            }
        }
    }
}
