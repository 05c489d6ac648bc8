/*
 * A reading game. Each trial shows a text in a dialogue panel and creates a clickable answer item
 * for every other trial item. The test level is built from raw content lines. Each group starts
 * with a "group:" line, followed by a MODEL item that holds the text and by answer lines, one of
 * them marked target="true". GenerateTrial fills and shows the panel. HideTrialItemsAfterDelay
 * later clears the answers and hides the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.dialoguegame
{
    public class DialogueGame : BaseTrialGame
    {

        [Header("DialogueGame")]
        public GameObject dialogue;
        public TMPro.TMP_Text dialogueText;

        /// <summary>
        /// Level of this class for testing purposes (from Game -> Init Testing). Apply test settings in it.
        /// </summary>
        public override QuateVia.levels.GameLevel GetLevelForTesting()
        {
            QuateVia.levels.GameLevel level = new QuateVia.levels.GameLevel("DialogueGame");

            level.settings.instructionSettings.instructionsText = "Lue teksti ja valitse sopiva otsikko.";

            level.contentRawData.Add("group:");
            level.contentRawData.Add("\"Kinkaju elää erilaisissa metsissä, kuten kuivissa trooppisissa metsissä, hakatuissa metsissä, Amazonasin sademetsissä, Atlantin rannikkometsissä, trooppisissa ikivihreissä metsissä ja Surinamen savannialueen metsissä. Elinympäristövaatimuksia ei ole täysin tutkittu.\n\nLaji syö useita kasvi- ja hedelmälajeja. Tärkein yksittäinen ravinnonlähde on viikuna, joka voi kattaa jopa puolet ruokavaliosta. Kinkajulla on pitkä kieli, minkä perusteella lajin arvellaan syövän myös pieniä hyönteisiä, kasvien mettä ja kukkia. Muurahaiset muodostavat kausittain tärkeän ravinnonlähteen.\" itemType=\"MODEL\"");
            level.contentRawData.Add("\"Keski- ja Etelä-Amerikan metsät\"");
            level.contentRawData.Add("\"Kinjaku syö kasveja ja hedelmiä\"");
            level.contentRawData.Add("\"Kinjakun elinympäristö ja ravinto\" target=\"true\"");
            level.contentRawData.Add("group:");
            level.contentRawData.Add("\"Mitäs tähän sanot?\" itemType=\"MODEL\"");
            level.contentRawData.Add("\"Vastaan väärin\"");
            level.contentRawData.Add("\"Vastaan oikein\" target=\"true\"");

            ApplyFeedbackTestSettings(level);

            return level;
        }


        internal protected override List<QuateVia.adaptation.TrialItem> GenerateTrial()
        {

            foreach (QuateVia.adaptation.TrialItem item in activeTrial.Items)
            {
                // MODEL items go into the panel text, and if a trial had several, the last one
                // would remain. All other items become answers through the factory.
                if(item.itemType == QuateVia.adaptation.ItemType.MODEL)
                {
                    dialogueText.text = item.RichText;
                } else
                {
                    trialItemFactory.CreateItem(item);
                }
            }

            // The panel is shown only after its text and all answers are in place.
            dialogue.SetActive(true);
            
            return activeTrial.Items;
        }

        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = DelayBeforeTrialItemReset)
        {
            // The wait is always one second longer than the given delay. showCorrect is not used,
            // so all answers are reset together and the panel is then hidden.
            yield return new WaitForSeconds(delay + 1);
            trialItemFactory.ResetTrialItems();
            dialogue.SetActive(false);
        }
    }
}
