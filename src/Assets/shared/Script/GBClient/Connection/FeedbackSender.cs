/*
 * Posts user feedback, an email, the log as UTF-8 bytes, a version string and an optional JPEG
 * screenshot as one form to the configured feedback server. The bool overload captures the
 * screenshot and hands it to the byte-array overload, which builds and sends the form.
 */
using System.Text;
using QuateVia;
using UnityEngine;


namespace Assets.shared.Script.GBClient.Connection
{
    internal class FeedbackSender
    {
        public static WWW SendFeedback(string text, string email, bool sendScreenshot, string log)
        {
            byte[] screenshot = null;

            if (sendScreenshot)
            {
                var tex = QuateVia.camera.ScreenShotTaker.LoadScreenshot();
                // If no screenshot loads, screenshot stays null and the form leaves that field
                // out.
                if (tex != null)
                {
                    screenshot = tex.EncodeToJPG();
                }
            }

            return SendFeedback(text, email, screenshot, log);
        }

        public static WWW SendFeedback(string text, string email, byte[] screenshot, string log)
        {
            var form = new WWWForm();
            form.AddField("feedback", text);
            form.AddField("email", email);
            form.AddBinaryData("log", Encoding.UTF8.GetBytes(log));
            form.AddField("version", LaunchConfig.Instance.GameName + "_" + LaunchConfig.Instance.gameID + "_" + VersionInfo.Instance.BuildDateString() + " v" + VersionInfo.Instance.versionCode + " " + Application.platform);

            if (screenshot != null)
            {
                form.AddBinaryData("screenshot", screenshot);
            }

            // Creating a WWW with a form starts the POST at once, and the caller watches the
            // returned object for completion.
            var www = new WWW(LaunchConfig.Instance.FeedbackServerSettings.ServerURL, form);

            Debug.Log(text);
            return www;
        }
    }
}
