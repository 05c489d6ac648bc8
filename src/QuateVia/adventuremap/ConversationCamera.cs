/*
 * Renders a model into a render texture through a camera that sees only one layer, by moving the
 * model's renderers onto that layer for each render and back afterwards. SetupRenderering records
 * every renderer's own layer and enables the camera. OnPreCull switches the renderers to
 * TargetLayer and OnPostRender restores them, both only while a target texture is set. The camera
 * starts disabled, and StopRendering disables it again.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

namespace QuateVia.adventuremap
{
    [RequireComponent (typeof(Camera))]
    public class ConversationCamera : MonoBehaviour
    {
        private Camera cam;
        public Material portraitMaterial;

        private int _targetLayer;

        /// <summary>
        /// Parallel to modelRenderers: origLayers[i] holds the layer of modelRenderers[i]'s object,
        /// so RestoreLayers relies on both keeping the same order and length.
        /// </summary>
        private int[] origLayers;
        private List<Renderer> modelRenderers = new List<Renderer> ();

        public RenderTexture RT {
            set { cam.targetTexture = value; }
        }

        public int TargetLayer {
            get { return _targetLayer; }
            set {
                _targetLayer = value;
                // The culling mask is a bit set, so layer 9 gives 1 << 9 = 512 and the camera
                // draws only that layer.
                cam.cullingMask = 1 << value;
            }
        }

        void Awake ()
        {
            cam = GetComponent<Camera> ();
            cam.enabled = false;
            Color bgColor = cam.backgroundColor;
            // An alpha of 1 makes the cleared pixels in the texture opaque.
            bgColor.a = 1.0f;
            cam.backgroundColor = bgColor;
            cam.useOcclusionCulling = false;
            cam.allowHDR = false;
            if (Game.IsMobile) {
                cam.allowMSAA = false;
            }
        }

        void OnDestroy ()
        {
            modelRenderers.Clear ();
            modelRenderers = null;
        }

        internal void SetupRenderering (GameObject obj)
        {
            // Passing true also collects renderers on inactive children.
            obj.GetComponentsInChildren<Renderer> (true, modelRenderers);
            origLayers = new int[modelRenderers.Count];
            for (int i = 0; i < modelRenderers.Count; i++) {
                origLayers [i] = modelRenderers [i].gameObject.layer;
            }

            cam.enabled = true;
        }

        internal void StopRendering ()
        {
            cam.enabled = false;
        }

        void SwitchLayers (int layer)
        {
            for (int i = 0; i < modelRenderers.Count; i++) {
                Renderer mr = modelRenderers [i];
                mr.gameObject.layer = layer;
            }
        }

        void RestoreLayers ()
        {
            for (int i = 0; i < modelRenderers.Count; i++) {
                modelRenderers [i].gameObject.layer = origLayers [i];
            }
        }


        void OnPreCull ()
        {
            // The same check in OnPostRender keeps each layer switch paired with a restore.
            if (cam.targetTexture != null) {
                SwitchLayers (TargetLayer);
            }
        }

        void OnPostRender ()
        {
            if (cam.targetTexture != null) {
                RestoreLayers ();
            }
        }
    }
}
