/*
 * Shows a row of sprites that spreads sideways and drifts vertically after a delay. SetSprites
 * reuses or creates child objects from spriteModel and lays them out at the starting spread. It
 * also gives each child a random tilt, spin, vertical target and a scale fitted to spriteSize. It
 * sets the timer negative so that Update waits spreadDelay before animating. Update then
 * interpolates positions over spreadDuration.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.cookinggame
{
    /// <summary>
    /// Visual group of ingredient icons tumbling out of the pot.
    /// </summary>
    public class SpriteGroup : MonoBehaviour
    {
        [SerializeField]
        private GameObject spriteModel;

        [SerializeField]
        private float horizontalSpreadStart = 1f;

        [SerializeField]
        private float horizontalSpreadEnd = 2f;

        [SerializeField]
        private float spriteSize = 1f;

        [SerializeField]
        private float spreadDuration = 1f;

        /// <summary>
        /// SetSprites sets the timer to minus this value, and Update only animates once the timer
        /// reaches zero.
        /// </summary>
        [SerializeField]
        private float spreadDelay = 1f;

        private float timer;

        private List<Transform> children = new List<Transform>();

        /// <summary>
        /// Final vertical offset for each active child, drawn between -2 and 2 and indexed like
        /// children.
        /// </summary>
        private List<float> childOffset = new List<float>();

        void Update()
        {
            timer += Time.deltaTime;

            // Spread out ingredients after delay
            if (children.Count > 1 && timer >= 0)
            {
                // Mathf.Lerp clamps t to the range 0 to 1, so once spreadDuration has passed the
                // children hold their end positions.
                float t = timer / spreadDuration;

                float spread = Mathf.Lerp(horizontalSpreadStart, horizontalSpreadEnd, t);

                for (int i = 0; i < children.Count; ++i)
                {
                    // Even spacing across the spread: with three children and a spread of 1.5
                    // (halfway from 1 to 2), x becomes -1.5, 0 and 1.5. A single child never moves
                    // because the Count > 1 check skips it.
                    float a = (float)i / (children.Count - 1);

                    // Horizontal spread + dive into bowl
                    children[i].localPosition = new Vector3(Mathf.Lerp(-spread, spread, a),
                        Mathf.Lerp(0, childOffset[i], t), 0);
                }
            }
        }

        /// <summary>
        /// Set sprites for display.
        /// </summary>
        public void SetSprites(List<Sprite> sprites)
        {
            // Restarts the animation with the delay before it; the children hold their initial
            // layout until the timer reaches zero.
            timer = -spreadDelay;

            // Create additional
            while (transform.childCount < sprites.Count)
                Instantiate(spriteModel, transform);

            // Hide extra children
            for (int i = 0; i < transform.childCount; ++i)
                transform.GetChild(i).gameObject.SetActive(i < sprites.Count);

            children.Clear();
            childOffset.Clear();

            for (int i = 0; i < sprites.Count; ++i)
            {
                // The first sprites.Count children display the sprites, in order.
                Transform child = transform.GetChild(i);

                children.Add(child);
                childOffset.Add(Random.Range(-2f, 2f));

                child.GetComponent<SpriteRenderer>().sprite = sprites[i];

                if (sprites.Count > 1)
                {
                    float a = (float)i / (sprites.Count - 1);

                    // Matches the positions Update computes at t = 0, so the spread starts without
                    // a jump.
                    child.localPosition = new Vector3(Mathf.Lerp(-horizontalSpreadStart, horizontalSpreadStart, a), 0, 0);
                }
                else
                    child.localPosition = Vector3.zero;

                AutoRotation autoRotation = child.GetComponent<AutoRotation>();

                // Gives a random starting tilt, and a random spin when an AutoRotation component
                // is present.
                child.localEulerAngles = new Vector3(0, 0, Random.Range(-15f, 15f));

                if (autoRotation != null)
                {
                    autoRotation.autoRotationSpeed =
                        new Vector3(0, 0, Random.Range(-15f, 15f));
                }

                // Adjust scale
                float scale = spriteSize / Mathf.Max(sprites[i].bounds.size.x, sprites[i].bounds.size.y);
                // Fits the longer side of the sprite to spriteSize; for example, with spriteSize 1
                // a sprite 2 by 0.5 units across gets scale 0.5.
                child.localScale = new Vector3(scale, scale, scale);
            }
        }
    }
}
