/*
 * Handles a click on a findable mushroom. It picks one line of a localized, newline-separated
 * quest message, chosen by a counter stored in the player's progress. The counter is read and
 * written with a flag for whether the player can read sentences. The line is shown as quest text,
 * and the callback passed with it plays the death animation and then collects the map node.
 */
using QuateVia;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.player;
using System.Collections;
using UnityEngine;
using Localization;

public class FindableMushroom : MonoBehaviour
{
    bool clicked;

	public void Clicked()
    {
        // Only the first click counts, so the counter advances at most once per mushroom.
        if (clicked)
            return;
        clicked = true;

        bool canReadSentences = false;
        // If the reading check throws, canReadSentences stays false and the easier message set is
        // used.
        try
        {
            canReadSentences = QuateVia.game.GameSettings.levelSelection.levelChooser.CanRead(QuateVia.adaptation.ContentType.Sentences);
        }
        catch(System.Exception)
        {
            Debug.Log("Mushroom needs to know if player can read or not to give proper sentences.");
        }

        int messageId = PlayerHandler.CurrentPlayer.progress.GetFromDictionary(ProgressID.HideAndSeekMushroomTalk, canReadSentences, 0);
        string msg = Language.Get(canReadSentences ? "map_hideandseekHarder" : "map_hideandseek", "Quests");
        string[] msgs = msg.Split('\n');
        // The modulo wraps the counter over the available lines. Example: counter 5 with three
        // lines shows line index 2.
        int readToShow = messageId % msgs.Length;

        QuestState.DisplayQuestText(msgs[readToShow], null, gameObject, () => 
        { 
            StartCoroutine(Collect()); 
        });

        messageId++;
        PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.HideAndSeekMushroomTalk, canReadSentences, messageId);
    }
    IEnumerator Collect()
    {
        yield return new WaitForSeconds(.35f);
        GetComponentInChildren<MushroomMon_Ani_Test>().DeathAni();
        yield return new WaitForSeconds(1.15f);
        GetComponentInChildren<MapCollectibleNode>().Collect();
    }
}
