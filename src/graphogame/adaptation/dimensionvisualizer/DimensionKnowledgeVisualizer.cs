/*
 * Builds a menu that shows the player's knowledge of letters, syllables and words, one tab for
 * each content type. In Start the visualizer loads the three content sets from text resources. For
 * each tab it sets a header percentage and asks the DimensionTab to create one DimensionInfo for
 * each dimension. It then adds a ContentItem for each item, whose slider and gradient colour show
 * the item's knowledge as a fraction of the item knowledge limit. SetActiveTab shows one tab at a
 * time and colours its button. The shared gradient is reached through the visualizer reference
 * passed down at creation.
 */
using QuateVia;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.adaptation.generaldimension;
using QuateVia.ingame;
using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace graphogame.adaptation.dimensionvisualizer
{
    public class ContentItem: MonoBehaviour
    {
        [SerializeField] Slider slider;
        [SerializeField] Image fillImage;
        [SerializeField] TMP_Text text;

        public void SetItem(string itemName, float knownPercentage, DimensionKnowledgeVisualizer visualizer)
        {
            text.text = itemName;
            // The value is clamped to 0..1 before use: knowledge of twice the limit gives 2,
            // clamped to 1, so the slider is full and the colour is taken from the gradient's end.
            knownPercentage = Mathf.Clamp(knownPercentage, 0, 1);
            slider.value = knownPercentage;
            fillImage.color = visualizer.knowledgeGradient.Evaluate(knownPercentage);
        }


        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, and it fills the
        /// serialized references from this object and its children.
        /// </summary>
        void Reset()
        {
            slider = GetComponentInChildren<Slider>();
            fillImage = transform.FindTransformInChildren("Fill").GetComponent<Image>();
            text = GetComponent<TMP_Text>();
        }

    }


    public class DimensionInfo : MonoBehaviour
    {
        [SerializeField] ContentItem itemPrefab;
        [SerializeField] Transform itemsHolder;
        [SerializeField] TMP_Text dimensionPercentage;
        [SerializeField] TMP_Text dimensionNum;
        DimensionKnowledgeVisualizer visualizer;
        /// <summary>
        /// Init must run before AddItem, because AddItem passes the stored visualizer on to SetItem
        /// for its gradient.
        /// </summary>
        public void Init(int num, float percentage, DimensionKnowledgeVisualizer visualizer)
        {
            this.visualizer = visualizer;
            dimensionNum.text = num.ToString();
            // The fraction is shown as a whole percentage: 0.456 becomes RoundToInt(45.6) = 46,
            // which is shown as "46%".
            dimensionPercentage.SetText("{0}%", Mathf.RoundToInt(percentage * 100));
        }

        public void AddItem(string itemName, float knowledgePercentage)
        {
            ContentItem newItem = Instantiate(itemPrefab);
            // Passing false keeps the prefab's local transform values under the holder instead of
            // its world position.
            newItem.transform.SetParent(itemsHolder, false);
            newItem.SetItem(itemName, knowledgePercentage, visualizer);
        }
    }

    public class DimensionKnowledgeVisualizer : BaseMenu
    {
        [SerializeField] DimensionTab lettersTab;
        [SerializeField] DimensionTab syllablesTab;
        [SerializeField] DimensionTab wordsTab;
        public Gradient knowledgeGradient;
        LetterContents letterContents;
        SyllableContents syllableContents;
        WordContents wordContents;
        public Image lettersButton;
        public Image syllablesButton;
        public Image wordsButton;
        public Color activeTabColor = Color.cyan;
        public Color inactiveTabColor = Color.gray;


        /// <summary>
        /// 1 selects letters, 2 syllables and 3 words; any other value changes neither the tabs nor
        /// the button colours.
        /// </summary>
        public void SetActiveTab(int val)
        {
            switch (val)
            {
                case 1:
                    lettersTab.gameObject.SetActive(true);
                    syllablesTab.gameObject.SetActive(false);
                    wordsTab.gameObject.SetActive(false);
                    lettersButton.color = activeTabColor;
                    syllablesButton.color = inactiveTabColor;
                    wordsButton.color = inactiveTabColor;
                    break;
                case 2:
                    lettersTab.gameObject.SetActive(false);
                    syllablesTab.gameObject.SetActive(true);
                    wordsTab.gameObject.SetActive(false);
                    lettersButton.color = inactiveTabColor;
                    syllablesButton.color = activeTabColor;
                    wordsButton.color = inactiveTabColor;
                    break;
                case 3:
                    lettersTab.gameObject.SetActive(false);
                    syllablesTab.gameObject.SetActive(false);
                    wordsTab.gameObject.SetActive(true);
                    lettersButton.color = inactiveTabColor;
                    syllablesButton.color = inactiveTabColor;
                    wordsButton.color = activeTabColor;
                    break;

            }
        }

        // Use this for initialization
        void Start()
        {
            // Letters are built first because the syllable and word contents both take
            // letterContents in their constructors.
            string letterContentsPath = "levels/letter_contents";
            string contentRawData = ResourceList.Instance.GetText(letterContentsPath);
            letterContents = new LetterContents(contentRawData, letterContentsPath, 8,
                                0, null);

            
            // Init syllables
            string syllableContentsPath = "levels/syllable_contents";
            contentRawData = ResourceList.Instance.GetText(syllableContentsPath);
            syllableContents = new SyllableContents(contentRawData, syllableContentsPath,
                              letterContents, null
                              );



            // Init words
            string wordContentsPath = "levels/word_contents";
            contentRawData = ResourceList.Instance.GetText(wordContentsPath);
            wordContents = new WordContents(contentRawData, wordContentsPath,
                              letterContents, null
                              );
            
            // Letter, syllable and word knowledge is divided by this limit to get a 0..1 fraction.
            float itemKnowledgeLimit = GeneralDimension.ItemKnowledgeLimit;


            // Init content tabs
            lettersTab.GetComponentInChildren<TMP_Text>().SetText("Letters {0}%", Mathf.RoundToInt(letterContents.GetPercentageKnown() * 100));
            // Letters get a single dimension numbered 1, with every letter's content data listed
            // under it.
            var letterInfos = letterContents.getContentData();
            DimensionInfo letterDimension = lettersTab.AddDimension(1, letterContents.GetPercentageKnown());
            foreach (ContentData content in letterInfos)
            {
                string letterName = content.content;
                float itemKnowledge = PlayerKnowledge.GetItemKnowledge(letterName);
                // Each letter's raw knowledge is divided by the limit; SetItem clamps the result
                // into 0..1.
                letterDimension.AddItem(letterName, itemKnowledge/itemKnowledgeLimit);
            }

            

            // Syllables
            int dimensionIndex = 0;

            syllablesTab.GetComponentInChildren<TMP_Text>().SetText("Syllables {0}%", Mathf.RoundToInt(syllableContents.GetPercentageKnown() * 100));
            // Each entry of difficultyAdjustedContent becomes its own dimension, numbered 1, 2, 3
            // and so on by the pre-increment, and holds all of that entry's instances.
            var syllableInfosList = syllableContents.syllableDimension.difficultyAdjustedContent;
            foreach(ContentData contentData in syllableInfosList)
            {
                DimensionInfo dimenInfo = syllablesTab.AddDimension(++dimensionIndex, syllableContents.syllableDimension.getContentPercentageKnown(contentData));
                foreach(string item in contentData.instances)
                {
                    dimenInfo.AddItem(item, PlayerKnowledge.GetItemKnowledge(item)/itemKnowledgeLimit);
                }
            }
            
            // words
            dimensionIndex = 0;

            // dimensionIndex was set back to 0 just before this, so word dimensions are also
            // numbered from 1.
            wordsTab.GetComponentInChildren<TMP_Text>().SetText("Words {0}%", Mathf.RoundToInt(wordContents.GetPercentageKnown() * 100));
            var wordInfosList = wordContents.wordDimension.difficultyAdjustedContent;
            foreach (ContentData contentData in wordInfosList)
            {
                DimensionInfo dimenInfo = wordsTab.AddDimension(++dimensionIndex, wordContents.wordDimension.getContentPercentageKnown(contentData));
                foreach (string item in contentData.instances)
                {
                    dimenInfo.AddItem(item, PlayerKnowledge.GetItemKnowledge(item)/itemKnowledgeLimit);
                }
            }

        }
    }

    /// <summary>
    /// Creates DimensionInfo rows under its holder and gives each one this tab's visualizer
    /// reference, which must be assigned for the item colours to work.
    /// </summary>
    public class DimensionTab : MonoBehaviour
    {
        [SerializeField] DimensionInfo dimensionPrefab;
        [SerializeField] Transform dimensionsHolder;
        [SerializeField] DimensionKnowledgeVisualizer visualizer;

        public DimensionInfo AddDimension(int num, float percentage)
        {
            DimensionInfo newDimension = Instantiate(dimensionPrefab);
            // Init is called right after parenting, so the new row has its visualizer set before
            // the caller adds any items.
            newDimension.transform.SetParent(dimensionsHolder, false);
            newDimension.Init(num, percentage, visualizer);
            return newDimension;
        }
    }
}
