/*
 * Drifts a randomly sized, tinted and faded fish-school sprite horizontally across the rendering
 * camera's view. When it leaves a band around the camera, it wraps to the opposite side at a new
 * height.
 */
using UnityEngine;

namespace QuateVia.ingame.flowgame
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class FishSchool : MonoBehaviour
    {
        public float speed;
        public Sprite[] fishSchoolSprites;
        private SpriteRenderer _renderer;
        private Camera renderingCamera;

        void Start()
        {
            _renderer = GetComponent<SpriteRenderer>();
            this.renderingCamera = gameObject.RenderingCameras(true)[0];

            float scale = RandRange.RandFloat(0.33f, 0.5f);
            gameObject.SetScale(scale);
            // An empty sprite array keeps the renderer's existing sprite.
            if (this.fishSchoolSprites.Length > 0)
                this._renderer.sprite = this.fishSchoolSprites[RandRange.RandInt(0, this.fishSchoolSprites.Length)];

            float alpha = RandRange.RandFloat(0.4f, 0.8f);
            Color c = this._renderer.color;
            c.a *= alpha;
            this._renderer.color = c;

            // Speed has magnitude 0.1 to 0.2 times scale with a random sign. For example, 0.08 × 2
            // × 0.4 gives 0.064.
            this.speed = RandRange.RandFloat(0.05f, 0.1f) * (RandRange.RandBool() ? -2 : 2) * scale;
            // When moving right, the x scale is negated to flip the sprite horizontally.
            if (this.speed >= 0)
                gameObject.SetScaleX(-scale);

            var cameraTr = this.renderingCamera.transform;
            float x = cameraTr.position.x;
            float y = cameraTr.position.y;
            gameObject.SetLogicalPosition(
                x + RandRange.RandFloat(-1.5f, 1.5f),
                y + RandRange.RandFloat(-0.8f, 0.8f)
            );
        }

        void Update()
        {

            var cameraTr = this.renderingCamera.transform;
            float x = cameraTr.position.x;
            float y = cameraTr.position.y;
            // The local scale is the half-width of the band around the camera x where the fish
            // stays visible.
            float scale = 1.5f;
            gameObject.SetLogicalPositionX(gameObject.GetLogicalPositionX() + this.speed * Time.deltaTime);
            // Wrapping places the fish at 1.25, inside the 1.5 bound, so it is not wrapped again
            // on the next frame. Its y is re-rolled within ±0.7 of the camera.
            if (gameObject.GetLogicalPositionX() < x - scale)
            {
                gameObject.SetLogicalPositionX(x + 1.25f);
                gameObject.SetLogicalPositionY(y + RandRange.RandFloat(-0.7f, 0.7f));
            }
            else if (gameObject.GetLogicalPositionX() > x + scale)
            {
                gameObject.SetLogicalPositionX(x - 1.25f);
                gameObject.SetLogicalPositionY(y + RandRange.RandFloat(-0.7f, 0.7f));
            }

        }
    }
}
