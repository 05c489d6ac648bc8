using UnityEngine;

namespace QuateVia.ingame.quizgame
{
    /// <summary>
    /// Click hook that sends the clicked GameObject, as a BaseEvent sender, to the current trial
    /// game's item behaviour.
    /// </summary>
    public class QuizItemClickListener : MonoBehaviour
    {
        public void OnClick()
        {
            var currentModule = GameModule.FindModule<BaseTrialGame>();

            var evtData = new QuateVia.game.BaseEvent();
            evtData.sender = gameObject;
            currentModule.itemBehaviour.ItemClicked(evtData);
        }
    }
}
