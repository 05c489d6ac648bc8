using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/**
 *	Tab Behaviour. 
 * 	Put this on any gameObject to default behaviour of tab switching. 
 * 	If you attach this to a gameObject which already has a Selectable specified then you can 
 * 	tab from one gameObject with this component to another.
 * 	Make sure the gameObject is in an instanciated prefab for proper hierarchy, or just throw in the editor (the system will find the gameObject).
 * 	Gameobject must be enabled.
 * 
 */

[DisallowMultipleComponent]
public class TabBehaviour : MonoBehaviour {

    EventSystem system;

    // Use this for initialization
    void Start()
    {
        system = EventSystem.current;

    }

	// Update is called once per frame
	void Update () {
	    if(system.currentSelectedGameObject != null &&
            Input.GetKeyDown(KeyCode.Tab))
        {
            Selectable selectable = system.currentSelectedGameObject.GetComponent<Selectable>();
            if (selectable == null)
                return;
			
            bool shiftKey = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
            // Tab follows the navigation downward and Shift+Tab follows it upward.
            Selectable lnext = shiftKey ? selectable.FindSelectableOnUp() : selectable.FindSelectableOnDown();

            // At the end of the chain it wraps around by walking to the opposite end: the topmost
            // selectable for Tab, the bottommost for Shift+Tab.
            if (lnext == null)
            {
                lnext = selectable;
                Selectable next;
                if(shiftKey){
                    while ((next = lnext.FindSelectableOnDown()) != null)
                        lnext = next;
                }else{
                    while ((next = lnext.FindSelectableOnUp()) != null)
                        lnext = next;
                }
            }

            // Clicking an InputField activates it for typing, while selecting it alone leaves it
            // inactive.
            InputField inputfield = lnext.GetComponent<InputField>();
            if (inputfield != null)
                inputfield.OnPointerClick(new PointerEventData(system));

            system.SetSelectedGameObject(lnext.gameObject);
        }

    }
}
