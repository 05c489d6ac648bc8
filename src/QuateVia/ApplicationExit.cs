using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Quits the application with the exit code set before. In the editor the application quits
    /// only when exitAlsoEditor is set.
    /// </summary>
    public static class ApplicationExit
    {
        public static int exitCode = 0;
        public static bool exitAlsoEditor = false;

        public static void Exit()
        {
            if (Application.isEditor && !exitAlsoEditor)
                return;

            Application.Quit(exitCode);
        }
    }
}
