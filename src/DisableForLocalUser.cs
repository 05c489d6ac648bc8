/*
 * Once, at Start, makes the assigned Selectable non-interactable for a local current user and,
 * with alsoDeactivate set, also hides its object.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.user;

public class DisableForLocalUser : MonoBehaviour
{
    [SerializeField]
    private Selectable selectable;
    [SerializeField]
    private bool alsoDeactivate;

    private void Start()
    {
        if (selectable != null)
        {
            selectable.interactable = !UserHandler.Instance.CurrentUser.isLocal;
            if (alsoDeactivate)
            {
                selectable.gameObject.SetActive(selectable.interactable);
            }
        }
    }
}
