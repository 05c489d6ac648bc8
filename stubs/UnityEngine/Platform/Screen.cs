// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
namespace UnityEngine
{
    /// <summary>
    /// The window. Nothing is drawn; the size starts at 1920 × 1080 and changes with
    /// <see cref="SetResolution(int, int, bool)"/> (which the player program or a test may call)
    /// at once rather than at the end of the frame.
    /// </summary>
    public sealed class Screen
    {
        private static int screenWidth = 1920;
        private static int screenHeight = 1080;
        private static int screenRefreshRate = 60;
        private static bool isFullScreen;

        public static int width
        {
            get { return screenWidth; }
        }

        public static int height
        {
            get { return screenHeight; }
        }

        public static float dpi
        {
            get { return 96f; }
        }

        public static bool fullScreen
        {
            get { return isFullScreen; }
            set { isFullScreen = value; }
        }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static bool autorotateToPortrait { get; set; }

        public static bool autorotateToPortraitUpsideDown { get; set; }

        public static bool autorotateToLandscapeLeft { get; set; } = true;

        public static bool autorotateToLandscapeRight { get; set; } = true;

        /// <summary>A <see cref="SleepTimeout"/> value or seconds.</summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        /// <summary>The display's mode: the window's size at 60 Hz.</summary>
        public static Resolution currentResolution
        {
            get { return new Resolution { width = screenWidth, height = screenHeight, refreshRate = screenRefreshRate }; }
        }

        /// <summary>The modes of the display, smallest first, with the current one among them.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                var sizes = new[] { new[] { 800, 600 }, new[] { 1024, 768 }, new[] { 1280, 720 }, new[] { 1366, 768 }, new[] { 1600, 900 }, new[] { 1920, 1080 } };
                var list = new System.Collections.Generic.List<Resolution>();
                bool hasCurrent = false;
                foreach (int[] size in sizes)
                {
                    hasCurrent |= size[0] == screenWidth && size[1] == screenHeight;
                    list.Add(new Resolution { width = size[0], height = size[1], refreshRate = screenRefreshRate });
                }
                if (!hasCurrent)
                {
                    list.Add(currentResolution);
                    list.Sort((a, b) => a.width != b.width ? a.width.CompareTo(b.width) : a.height.CompareTo(b.height));
                }
                return list.ToArray();
            }
        }

        /// <summary>The start values again (for the stand-in's reset).</summary>
        internal static void Reset()
        {
            screenWidth = 1920;
            screenHeight = 1080;
            screenRefreshRate = 60;
            isFullScreen = false;
            orientation = ScreenOrientation.LandscapeLeft;
            autorotateToPortrait = false;
            autorotateToPortraitUpsideDown = false;
            autorotateToLandscapeLeft = true;
            autorotateToLandscapeRight = true;
            sleepTimeout = SleepTimeout.SystemSetting;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen, 0);
        }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            if (width > 0 && height > 0)
            {
                screenWidth = width;
                screenHeight = height;
            }
            isFullScreen = fullscreen;
            if (preferredRefreshRate > 0)
            {
                screenRefreshRate = preferredRefreshRate;
            }
        }
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3,
    }
}
