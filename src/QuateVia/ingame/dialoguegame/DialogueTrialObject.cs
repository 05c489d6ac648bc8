/*
 * An answer entry whose shown number follows its position among its siblings. It can be chosen
 * with the matching top-row or numpad digit key while it is interactable. Answered builds a click
 * event with this object as sender and passes it to the current trial game's item behaviour, the
 * same entry point that a mouse click uses.
 */
using QuateVia;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.dialoguegame
{
    public class DialogueTrialObject : UITrialObject
    {
        public RectTransform rectTrans;
        public TextMeshProUGUI answerText;
        public TextMeshProUGUI answerNumberText;
        private int answerNumber;

        private readonly KeyCode[] numericKeys = {
            KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3,
            KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6,
            KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9
        };
        private readonly KeyCode[] numpadKeys = {
            KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3,
            KeyCode.Keypad4, KeyCode.Keypad5, KeyCode.Keypad6,
            KeyCode.Keypad7, KeyCode.Keypad8, KeyCode.Keypad9
        };

        private void Update()
        {
            if (rectTrans.hasChanged)
            {
                // The number is the sibling index plus one, so the first child shows 1 and the
                // third shows 3.
                answerNumber = (rectTrans.GetSiblingIndex() + 1);
                answerNumberText.SetText("{0}", answerNumber);
            }

            if (selectable.IsInteractable())
            {
                // Both key arrays cover only 1 to 9, so answerNumber must be in that range, for
                // example answerNumber 3 maps to Alpha3 and Keypad3.
                KeyCode key = numericKeys[answerNumber -1];
                KeyCode key2 = numpadKeys[answerNumber - 1];

                if (GInput.GetKeyDown(key) || GInput.GetKeyDown(key2))
                {
                    Answered();
                }
            }
        }

        public void Answered()
        {
            QuateVia.game.BaseEvent e = new QuateVia.game.BaseEvent();
            e.sender = gameObject;
            GameModule.FindModule<BaseTrialGame>().itemBehaviour.ItemClicked(e);
        }
    }
}
