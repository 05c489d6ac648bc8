using UnityEngine;

namespace QuateVia.ingame.quizgame
{
    /// <summary>
    /// Shows at most one of the player, host and audience cameras and sets the Animator's
    /// CamVisible flag whenever one is shown. The string overload maps null or empty to none;
    /// otherwise it uses Enum.Parse, which is case-sensitive and throws for unknown names.
    /// </summary>
    public class ExtraCameras : MonoBehaviour
    {
        public GameObject playerCamera;
        public GameObject hostCamera;
        public GameObject audienceCamera;
        public GameObject canvas;

        public CameraPathAnimator audienceCameraPath;

        public void ShowCamera(string cam)
        {
            ExtraCamName camName = ExtraCamName.none;
            if (cam != null && cam.Length > 0)
            {
                camName = (ExtraCamName)System.Enum.Parse(typeof(ExtraCamName), cam);
            }
            ShowCamera(camName);
        }
        
        public void ShowCamera(ExtraCamName camName)
        {
            // enable or disable each camera as needed.
            playerCamera.SetActive(camName == ExtraCamName.player);
            hostCamera.SetActive(camName == ExtraCamName.host);
            if (camName == ExtraCamName.audience)
            {
                audienceCamera.SetActive(true);
                // Stop runs before Play on every selection, even when the audience camera was
                // already showing.
                audienceCameraPath.Stop();
                audienceCameraPath.Play();
                audienceCameraPath.gameObject.SetActive(true);
            }
            else
            {
                audienceCamera.SetActive(false);
                audienceCameraPath.Stop();
                audienceCameraPath.gameObject.SetActive(false);
            }

            // CamVisible is false only for none.
            GetComponent<Animator>().SetBool("CamVisible", camName != ExtraCamName.none);
        }
    }
}
