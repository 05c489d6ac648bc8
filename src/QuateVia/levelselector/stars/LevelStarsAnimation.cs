/*
 * Plays the star reveal on a level button. All stars are dimmed, then one star is lit every half
 * second up to the earned count, each with particles and a rising chime. The animation object
 * destroys itself a second after the last star.
 */
using System.Collections;
using QuateVia.Analysis;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.levelselector.stars
{
    public class LevelStarsAnimation : MonoBehaviour
    {
        public AudioSource starBling;
        public ParticleSystem particles;
        public void ShowStarsAnimation(StarsLevelButton levelButton, LevelStars levelStars)
        {
            StartCoroutine(StarsRevealRoutine(levelButton, levelStars));
        }

        private IEnumerator StarsRevealRoutine(StarsLevelButton levelButton, LevelStars levelStars)
        {
            foreach (var star in levelButton.stars)
            {
                star.color = levelButton.starDimColor;
            }
            
            levelButton.SetStarsVisible(levelStars);
            var wait = new WaitForSeconds(0.5f);
            for (int i = 0; i < levelStars.stars; i++)
            {
                yield return wait;
                
                Image star;
                // Single-star levels light stars[1], the centre slot, so such a button needs at
                // least two star images.
                if (levelStars.maxStars == 1)
                {
                    //Show the single star at the center
                    star = levelButton.stars[1];
                }
                else
                {
                    star = levelButton.stars[i];
                }
                
                star.color = levelButton.starBrightColor;
                
                // Glow is added only when every star is earned and a parent carries a
                // PulseAnimationSynched.
                if (levelStars.HasAllStars)
                {
                    var syncHandler = levelButton.GetComponentInParent<PulseAnimationSynched>();
                    if (syncHandler != null)
                    {
                        levelButton.ShowStarGlow(star.transform, syncHandler);
                    }
                }

                RectTransform starTrans = (RectTransform) star.transform;

                Vector3[] worldCorners = new Vector3[4];
                starTrans.GetWorldCorners(worldCorners);
                // Corners run bottom-left, top-left, top-right, bottom-right, so averaging 0 and 2
                // gives the star's centre in world space.
                Vector3 middle = (worldCorners[0] + worldCorners[2]) / 2f;

                particles.transform.position = middle;
                particles.Play();

                // Stopping first restarts the chime for each star. Pitch rises 0.1 per star, so
                // the third star plays at 1.2.
                starBling.Stop();
                starBling.pitch = 1 + i/10f;
                starBling.Play();
            }

            yield return new WaitForSeconds(1f);
            
            Destroy(gameObject);
        }
    }
}
