/*
 * Switches a tree quest between its open and locked visuals. Opening waits two seconds and then
 * advances the linked ToggleQuest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class TreeQuestLockEvents : MonoBehaviour
{
    public GameObject open;
    public GameObject locked;
    public QuateVia.adventuremap.ToggleQuest toggleQuest;

    public void Open()
    {
        locked.SetActive(false);
        open.SetActive(true);
    }

    public void Closed()
    {
        locked.SetActive(true);
        open.SetActive(false);
    }

    public void Opening()
    {
        StartCoroutine(OpeningAnimation());
    }

    public IEnumerator OpeningAnimation()
    {
        yield return new WaitForSeconds(2f);
        toggleQuest.AdvanceQuest();
    }
}
