/*
 * Detects words a player keeps getting wrong and raises an alert for them as one stage of
 * player-data processing. OnPlayerDataProcessBegin resets the shared DataGathering instance,
 * OnPlayerDataProcessTrial feeds each usable trial into it until it reports done, and
 * OnPlayerDataProcessEnd turns the gathered counts into an alert. Subclasses supply the
 * problematic-answer test, the threshold and the alert itself, and must assign the data field
 * before the first call, since every stage dereferences it.
 */
using QuateVia.Protobuf.Logging;
using QuateVia.player.stats;
using System.Collections.Generic;

namespace QuateVia.player.alerts
{

    public abstract class BaseWordAlertProcessor : IProcessPlayerData
    {

        protected const string DASH_ESCAPE = "%DASH%";
        
        /// <summary>
        /// Holds the sorted problem-word counts only while OnPlayerDataProcessEnd calls
        /// CreateAlert, and is emptied right after.
        /// </summary>
        protected List<KeyValuePair<string, int>> mistakes = new List<KeyValuePair<string, int>>();
        protected DataGathering data;

        /// <summary>
        /// Counts, over a sample of wrong answers, how many were problematic and which target words
        /// they hit; subclasses may also change the sample size or how a first occurrence is
        /// stored.
        /// </summary>
        protected abstract class DataGathering
        {

            internal int problems;
            internal int trialsProcessed;

            public bool done;

            public Dictionary<string, int> problemWords = new Dictionary<string, int>();

            protected DataGathering()
            {
            }

            protected virtual int NumSamples
            {
                get
                {
                    return 100;
                }
            }

            internal virtual void Clear()
            {
                problemWords.Clear();
                problems = 0;
                trialsProcessed = 0;
                done = false;
            }

            protected abstract bool IsProblematicAnswer(string target, string answer);
            protected virtual void AddProblemWord(string target, string answer)
            {
                problemWords[target] = 1;
            }

            /// <summary>
            /// Correct answers return before trialsProcessed is incremented, so only wrong answers
            /// count toward NumSamples and the percentage. A repeat problem word has its count
            /// incremented, while a first one goes through AddProblemWord, which by default stores
            /// 1.
            /// </summary>
            public void Update(ProtoMiniLogTrial trial)
            {

                if( ! done )
                {

                    if (trial.answerWasCorrect)
                    {
                        return;
                    }

                    if ( IsProblematicAnswer( trial.target, trial.answer ) ) 
                    {
                        int wordProblematicCount = 0;
                        if (problemWords.TryGetValue(trial.target, out wordProblematicCount))
                        {
                            problemWords[trial.target] = wordProblematicCount + 1;
                        }
                        else
                        {
                            AddProblemWord(trial.target, trial.answer);
                        }
                        problems++;
                    }

                    // With the default NumSamples of 100, the hundredth wrong answer sets done,
                    // and later calls change nothing.
                    if( ++trialsProcessed >= NumSamples)
                    {
                        done = true;
                    }

                }

            }

            /// <summary>
            /// Fraction of counted wrong answers that were problematic: 12 problematic out of 40
            /// gives 0.3. Ten or fewer counted trials give 0.
            /// </summary>
            internal float GetMistakePercentage()
            {
                // Minimum 10 trials before allowing to show anything
                if (trialsProcessed <= 10)
                {
                    return 0f;
                }
                return problems / (float)trialsProcessed;
            }
        }

        public static Dictionary<string, Dictionary<long, float>> stats = new Dictionary<string, Dictionary<long, float>>();

        string alertName;
        protected string AlertName { get { return alertName; } set { alertName = value; } }
        protected abstract float MistakePercentageThreshold { get; }

        public void OnPlayerDataProcessBegin(Player player)
        {
            data.Clear();
        }

        protected abstract void CreateAlert(Player player, float mistakePercentage);

        public bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {

            if( data.done )
            {
                return false; // no need to process any more trials even if they exist
            }

            // Trials with no answer or a target shorter than two characters are skipped without
            // counting, but returning true keeps later trials coming.
            if (trial.target == null || trial.target.Length < 2 || trial.answer == null)
            {
                return true;
            }

            data.Update(trial);

            return true;
        }

        public bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            return false;
        }

        public bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
        {
            return false;
        }

        public void OnPlayerDataProcessEnd(Player player)
        {
            // Removed first, so a player who no longer crosses the threshold ends up with no
            // alert.
            player.Alerts.RemoveAlert(alertName);

            float mistakePercentage = data.GetMistakePercentage();
            if (mistakePercentage > MistakePercentageThreshold)
            { 

                foreach (KeyValuePair<string, int> a in data.problemWords)
                {
                    mistakes.Add(a);
                }
                // Highest count first, with ties in ascending key order: sun:5, cat:3, dog:3 sorts
                // as sun, cat, dog.
                mistakes.Sort((KeyValuePair<string, int> a, KeyValuePair<string, int> b) =>
                {
                    if (a.Value == b.Value)
                    {
                        return a.Key.CompareTo(b.Key);
                    }
                    return b.Value - a.Value;
                });

                if (mistakes.Count > 0)
                {
                    CreateAlert(player, mistakePercentage);
                }

            }
            data.Clear();
            mistakes.Clear();
        }
    }
}
