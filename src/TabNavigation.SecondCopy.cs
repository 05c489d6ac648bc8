/*
 * Moves UI selection with Tab: Tab follows the selected element's downward navigation link, and
 * Shift+Tab follows the upward one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TabNavigation : MonoBehaviour
{


      /// <summary>
      /// The current EventSystem, cached in Start.
      /// </summary>
      EventSystem system;
      // Use this for initialization
       void Start()
       {
               system = EventSystem.current;
       }

       // Update is called once per frame
       void Update()
       {
               if (Input.GetKeyDown(KeyCode.Tab))
               {
                       if (system.currentSelectedGameObject != null)
                       {
                               // Tab does nothing unless the selected object has a Selectable.
                               if (system.currentSelectedGameObject.GetComponent<Selectable>() != null)
                               {
                                       Selectable next;
                				if (Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift)) {
                						next = 		system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();
                						} else {
								        next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
									}
                                       if (next != null)
                                       {
                                               // An input field also receives a synthetic pointer
                                               // click so that its text caret appears.
                                               InputField inputfield = next.GetComponent<InputField>();
                                               if (inputfield != null)
                                                       inputfield.OnPointerClick(new PointerEventData(system));  //if it's an input field, also set the text caret

                                               system.SetSelectedGameObject(next.gameObject);
                                       }else {
						                    // When there is no neighbour in that direction,
						                    // selection wraps to the first entry of
						                    // Selectable.allSelectables regardless of direction,
						                    // and no caret is set.
						                    next = Selectable.allSelectables[0];
								            system.SetSelectedGameObject(next.gameObject);
				}

                               }
                       }
               }
       }



}
