/*
 * Collects user feedback, an optional JPG screenshot, a log and build details into a multipart
 * form and posts it to the feedback server URL from LaunchConfig. The bool overload captures the
 * screenshot and hands off to the byte-array overload, which builds the request and starts it. The
 * caller gets the async operation back and must watch it for completion.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.shared.Script.GBClient.Connection
{
    /// <summary>
    /// Sends feedback with optional screenshot to the server 
    /// </summary>
    public static class FeedbackSender
    {
        /// <summary>
        /// Sends feedback to the server asynchronically using unitys web request class.
        /// </summary>
        public static UnityWebRequestAsyncOperation SendFeedback(string text, string email, bool sendScreenshot, string log, string currentLevelName = null)
        { 
            // Stays null when no screenshot is wanted or none could be loaded, so the form then
            // has no screenshot part.
            byte[] imageBytes = null;

            if (sendScreenshot)
            {
                var texture = QuateVia.camera.ScreenShotTaker.LoadScreenshot();

                if (texture != null)
                {
                    imageBytes = texture.EncodeToJPG();
                }
            }

            return SendFeedback(text, email, imageBytes, log, currentLevelName);
        }

        public static UnityWebRequestAsyncOperation SendFeedback(string text, string email, byte[] screenshot, string log, string currentLevelName)
        {
            WWWForm form = new WWWForm();
            form.AddField("feedback", text);
            form.AddField("email", email);
            // The log goes as a binary part rather than a text field; Encoding.GetBytes throws on
            // null, so log must not be null.
            form.AddBinaryData("log", System.Text.Encoding.UTF8.GetBytes(log));

            // Example: game id 3, name "Maze", build date D, version code 12 on Android gives
            // "(3)Maze D v12 Android".
            string version = "(" + (int)LaunchConfig.Instance.gameID + ")" + LaunchConfig.Instance.GameName + " " + VersionInfo.Instance.BuildDateString() + " v" + VersionInfo.Instance.versionCode + " " + Application.platform;
            form.AddField("version", version);

            if (!string.IsNullOrEmpty(currentLevelName)) {
                form.AddField("currentLevel", currentLevelName);
            }
           
            if (screenshot != null)
            {
                form.AddBinaryData("screenshot", screenshot);
            }

            UnityWebRequest request = UnityWebRequest.Post(LaunchConfig.Instance.FeedbackServerSettings.ServerURL, form);
            Debug.Log("Sending feedback:\n" + text); 
            // Starts the send without waiting; the returned operation completes later.
            return request.SendWebRequest(); 
        }
    }
}
