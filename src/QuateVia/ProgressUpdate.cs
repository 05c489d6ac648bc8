/*
 * Holds one progress report: a title, slider text, a progress value, and flags for an
 * indeterminate bar and for whether cancelling is allowed.
 */
namespace QuateVia
{
    public class ProgressUpdate
    {
        public string title;
        public string sliderText;
        public float progress;
        public bool indeterminate;
        public bool allowCancel;

        public ProgressUpdate(
            string title,
            string message,
            float progress,
            bool indeterminate,
            bool allowCancel
        )
        {
            this.title = title;
            // The constructor's message argument is stored as sliderText.
            this.sliderText = message;
            this.progress = progress;
            this.indeterminate = indeterminate;
            this.allowCancel = allowCancel;
        }
    }
}
