/*
 * Captures the screen into a single static RGB texture. LoadScreenshot returns that texture until
 * FreeScreenShot destroys it and clears the reference.
 */
using UnityEngine;

namespace QuateVia.camera
{
	public class ScreenShotTaker
	{
	    private static Texture2D screenshot;

		public static Texture2D TakeScreenShot()
		{
		    float width = Screen.width;
		    float height = Screen.height;

            screenshot = new Texture2D((int)width ,(int)height, TextureFormat.RGB24, false );
            // ReadPixels copies from the active render target, so the frame must already be
            // rendered when this runs.
            screenshot.ReadPixels (new Rect(0, 0, width, height), 0, 0);
            screenshot.Apply ();
		    screenshot.filterMode = FilterMode.Trilinear;

		    return screenshot;
		}

	    public static void FreeScreenShot()
	    {
            Object.Destroy(screenshot);
	        screenshot = null;
	    }

        public static Texture2D LoadScreenshot()
        {
		    return screenshot;
        }
    }
}
