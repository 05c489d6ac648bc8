/*
 * Extends CanvasScaler so that after each normal scaling pass it sends subscribers the canvas
 * scale factor, screen size and DPI. It sends only when the DPI or screen size differ from the
 * last values sent. DPI comes from ScreenDPI unless a DPISimulator exists with a positive forced
 * value. Listeners subscribe through AddCanvasScaleListerer and can be called at once with the
 * last cached values.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    [ExecuteInEditMode]
    [AddComponentMenu("Layout/Grapho Resolution", 100)]
    public class GraphoResolution : CanvasScaler
    {
        protected GraphoResolution()
        {
        }

        #region methods

        private float prevDPI;

        private Vector2 prevScreenSize = Vector2.zero;

        private Canvas canvas;

        protected override void OnEnable()
        {
            canvas = GetComponent<Canvas>();

            // canvas is fetched first because the base OnEnable can run Handle, which passes
            // canvas to the listeners.
            base.OnEnable();
        }

        #region canvasscalelistener


        public delegate void OnCanvasScale(Canvas canvas, float scale, Vector2 resolution, float dpi);

        private event OnCanvasScale CanvasScaleListeners;

        #endregion

        protected override void Handle()
        {
            base.Handle();

            float dpi = ScreenDPI.DPI;
            if (dpi == 0)
            {
                dpi = m_FallbackScreenDPI;
            }

            if (DPISimulator.Instance != null && DPISimulator.Instance.forceTestingDPI > 0)
            {
                dpi = DPISimulator.Instance.forceTestingDPI;
            }
            
            var resolution = new Vector2(Screen.width, Screen.height);

            if (dpi == prevDPI && resolution == prevScreenSize)
            {
                return; // No need to update, no change
            }
            
            this.prevScreenSize = resolution;
            this.prevDPI = dpi;

            if (this.CanvasScaleListeners != null)
            {
                // scaleFactor already reflects the base.Handle pass above.
                this.CanvasScaleListeners(this.canvas, this.canvas.scaleFactor, this.prevScreenSize, dpi);
            }
        }

        public void ForceScaleUpdate()
        {
            // Listeners are still notified only if the DPI or size changed, for example after
            // DPISimulator's forced value moves.
            Handle();
        }

        public void AddCanvasScaleListerer(OnCanvasScale method, bool callImmediately = true)
        {
            this.CanvasScaleListeners += method;

            if (callImmediately)
            {
                CallListener(method);
            }
        }

        public  void CallListener(OnCanvasScale method)
        {
            if (this.canvas != null)
            {
                // Before any notification, the cached size is zero and the DPI is 0.
                method(this.canvas, this.canvas.scaleFactor, this.prevScreenSize, this.prevDPI);
            }
        }

        public void RemoveCanvasScaleListener(OnCanvasScale method)
        {
            this.CanvasScaleListeners -= method;
        }

        #endregion

    }
}
