/*
 * Instruction text bubble that is dismissed by releasing the left mouse button anywhere; dismissal
 * destroys the bubble's object and then invokes listener.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.GUI
{
    public class InstructionsBubble : MonoBehaviour
    {
        public DefaultDelegate listener;

        public TMPro.TextMeshProUGUI textObject;

        [SerializeField]
        private Button nextButton;
        
        public bool ShowButton
        {
            get
            {
                // Reports false when no next button is assigned.
                return (nextButton != null) ? nextButton.interactable : false;
            }
            set
            {
                if(nextButton!=null)
                nextButton.interactable = value;
            }
        }

        public string text
        {
            get
            {
                return textObject.text;
            }

            set
            {
                textObject.text = value;
            }
        }

        public void Start ()
        {
        }

        public void Update()
        {
            if (Input.GetMouseButtonUp(0))
            {
                // With a next button assigned, clicks count only while it is interactable; without
                // one, every click dismisses.
                if (nextButton && !ShowButton)
                    return;

                Debug.Log("clicked");
                // Destroy takes effect at the end of the frame, so listener still runs while this
                // object exists.
                Destroy(gameObject);
                listener();
            }
        }
    }
}
