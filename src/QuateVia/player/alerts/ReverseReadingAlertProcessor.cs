/*
 * Flags players who answer a word with its reversed form. The nested data gathering class marks an
 * answer as problematic through IsReversedAnswer. CreateAlert turns a mistake rate into a graded
 * reverseReading DetailedAlert that lists example word pairs.
 */
using UnityEngine;
using QuateVia.Protobuf.Logging;
using QuateVia.adaptation.dimension;
using System.Text;

namespace QuateVia.player.alerts
{
    public class ReverseReadingAlertProcessor : BaseWordAlertProcessor
    {
        public const string ALERT_REVERSE_READING = "reverseReading";

        public ReverseReadingAlertProcessor()
        {
            data = new ReverseReadingDataGathering();
            AlertName = ALERT_REVERSE_READING;
        }

        protected override float MistakePercentageThreshold { get { return 0.03f; } }

        protected override void CreateAlert(Player player, float mistakePercentage)
        {
            StringBuilder builder = new StringBuilder();
            // The rate is cut, not rounded, to a whole percent: 0.129 gives "(12%)".
            builder.Append("(" + (int)(mistakePercentage * 100) + "%)   ");
            // Lists at most five targets from mistakes, each followed by a comma and its reversed
            // form.
            int n = Mathf.Min(5, mistakes.Count);
            for (int i = 0; i < n; i++)
            {
                string target = mistakes[i].Key;
                builder.Append(target);
                builder.Append(',');
                builder.Append(FinnishWordDistractorGenerator.Reverse(target));
                if (i < n - 1)
                {
                    builder.Append("   ");
                }
            }
            DetailedAlert alert = new DetailedAlert();
            // Hyphens and middle dots are removed from the finished text, including from the
            // reversed words.
            string str = builder.ToString().Replace("-", string.Empty).Replace("·", string.Empty);
            alert.AdditionalInfo = str;
            alert.AlertLevel = PlayerAlertLevel.LowAlert;

            // Grading is: 0.2 and above is High, above 0.1 up to below 0.2 is Medium, and anything
            // else is Low, so exactly 0.1 stays Low.
            if (mistakePercentage >= 0.2f)
            {
                alert.AlertLevel = PlayerAlertLevel.HighAlert;
            }
            else if (mistakePercentage > 0.1f)
            {
                alert.AlertLevel = PlayerAlertLevel.MediumAlert;
            }
            player.Alerts.SetAlert(ALERT_REVERSE_READING, alert);
        }

        public static bool IsReversedAnswer(string target, string answer)
        {
            var reversed = FinnishWordDistractorGenerator.Reverse(target);
            // A word that reads the same reversed cannot count as a reversal, since a correct
            // answer would then match it too.
            if (reversed.EqualsIgnoreCase(target)) return false;
            return answer.EqualsIgnoreCase(reversed);
        }

        class ReverseReadingDataGathering : DataGathering
        {
            /// <summary>
            /// Overrides the base sample count with 50.
            /// </summary>
            protected override int NumSamples { get { return 50; } }

            protected override bool IsProblematicAnswer(string target, string answer)
            {
                return IsReversedAnswer(target, answer);
            }
        }
    }
}
