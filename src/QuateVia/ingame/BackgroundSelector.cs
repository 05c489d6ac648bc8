using UnityEngine;
using QuateVia.adaptation;

namespace QuateVia.ingame
{
    public class BackgroundSelector
    {

        public static void SetDefaultBackgroundColor()
        {
            if (Ekapeli.Elsano) {
                MonoBehaviour.Instantiate(Resources.Load("DefaultBackgrounds/BlueGradientBackground"));
            } else {
                MonoBehaviour.Instantiate(Resources.Load("DefaultBackgrounds/YellowGradientBackground"));
            }
        }

        public static void SetBackgroundColor(Color c)
        {
            ResetBackground();
            Camera.main.backgroundColor = c;
        }

        public static void SetBackgroundSprite(Sprite sprite) {
            if(sprite == null) {
                ResetBackground();
                SetDefaultBackgroundColor();
                return;
            }
            GameObject background = GameObject.FindGameObjectWithTag("TAG_BACKGROUNDIMAGE");
            SpriteRenderer backGroundImage;
            ModuleBackground mBackground;
            if(background == null) {
                background = new GameObject("Background");
                background.layer = LayerMask.NameToLayer("Background Image");
                background.tag = "TAG_BACKGROUNDIMAGE";
                background.transform.position = Vector3.forward * 5f;
                backGroundImage = background.AddComponent<SpriteRenderer>();
                backGroundImage.sprite = sprite;
                mBackground = background.AddComponent<ModuleBackground>();
            } else {
                backGroundImage = background.GetComponent<SpriteRenderer>();
                backGroundImage.sprite = sprite;
                backGroundImage.enabled = true;
                mBackground = background.GetComponent<ModuleBackground>();
                mBackground.AdjustBackground();
            }
        }

        public static void SetBackgroundSprite(string spriteResPath) {
            Sprite backgroundSprite = ResourceList.Instance.GetSprite(spriteResPath);
            if(backgroundSprite == null) {
                Debug.LogWarning("Could not load background " + spriteResPath);
            }
            SetBackgroundSprite(backgroundSprite);
        }

        private static void ResetBackground() {
            GameObject background = GameObject.FindGameObjectWithTag("TAG_BACKGROUNDIMAGE");
            if(background != null) {
                SpriteRenderer backGroundImage = background.GetComponent<SpriteRenderer>();
                if(backGroundImage != null) {
                    backGroundImage.enabled = false;
                }
            }
        }

        public static void SelectBackground(string background)
        {
            if (background == null || background.Length <= 0)
            {
                SetBackgroundColor(Color.gray);
            }
            else
            {
                if (background.StartsWith("RGB:"))
                {
                    // parse out the colors
                    string[] colors = background.Substring(background.IndexOf(":") + 1).Split(new char[] { ',' });
                    Color newBgc;
                    try
                    {
                        newBgc = new Color(((int.Parse(colors[0]) / 255.0f)), ((int.Parse(colors[1]) / 255.0f)), ((int.Parse(colors[2]) / 255.0f)));
                    }
                    catch (System.Exception)
                    {
                        newBgc = Color.gray;
#if UNITY_EDITOR
                        Debug.Log("Error in parsing: " + colors[0] + " >" + colors[1] + " <" + colors[2]);
#endif
                    }
                    #if UNITY_EDITOR
                    Debug.Log("Parsed background colors " + colors[0] + "," + colors[1] + "," + colors[2] + ": " + newBgc.ToString());
                    #endif
                    SetBackgroundColor(newBgc);
                }
                else
                {
                    SetBackgroundSprite(background);
                }
            }
        }

        public static void GenerateBackground() {
            string[] potentialBackgrounds = new string[] { "Field", "HauntedHouse", "Hills", "Island", "Nature" };
            SetBackgroundSprite("Backgrounds/" + potentialBackgrounds[Random.Range(0, potentialBackgrounds.Length)]);
        }
    }
}
