/*
 * Shows tutorial hint objects on a clickable UI element until the current player clicks it, then
 * records the tutorial key in the player's progress and removes itself. OnEnable destroys the
 * component at once if the key is already recorded, works out whether a missing prerequisite key
 * locks it, and picks the clickability check. Each frame Update re-evaluates whether hints should
 * show; on a change it attaches or detaches the click listener and creates the hint instances on
 * first use. A click, button press or toggle switched on leads to Close, and progress events
 * unlock the button once the prerequisite is recorded.
 */
using System;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class TutorialButton : MonoBehaviour
{
    private delegate bool ClickableDelegate();

    /// <summary>
    /// Resolved once by SetIsClickableMethod and polled every frame; hints stay hidden while it
    /// returns false.
    /// </summary>
    private ClickableDelegate isClickableMethod;

    [SerializeField]
    private TutorialKey key;
    [SerializeField]
    private TutorialKey prereqKey;
    [SerializeField]
    private GameObject[] tutorialObjectPrefabs;

    private GameObject[] tutorialObjectInstances;
    private bool locked;
    private PlayerProgress progress;
    /// <summary>
    /// Last applied visibility; listeners are added or removed only when this changes.
    /// </summary>
    private bool tutorialObjectsActive;

    private void OnEnable()
    {
        if (PlayerHandler.CurrentPlayer == null)
            return;

        progress = PlayerHandler.CurrentPlayer.progress;
        if (progress == null)
            return;

        if (progress.ListContains<TutorialKey>(ProgressID.playerTutorial, key))
        {
            // Already completed: only this component is removed, the button itself stays.
            Destroy(this);
            return;
        }

        locked = false;
        // A prereqKey of NONE means there is no prerequisite.
        if (prereqKey != TutorialKey.NONE && !progress.ListContains<TutorialKey>(ProgressID.playerTutorial, prereqKey))
            locked = true;

        if (isClickableMethod == null)
            SetIsClickableMethod();

        DetermineTutorialObjectsActive();
    }

    private void Start()
    {
        // Subscribes only when there is a prerequisite and OnEnable found progress; Start runs
        // once, so re-enabling does not subscribe again.
        if (prereqKey != TutorialKey.NONE && progress != null)
            progress.ProgressChangeEvent += ProgressChanged;
    }

    private void ProgressChanged(DataChangeImportance importance)
    {
        // Recomputes the lock on every progress change and stops listening once the prerequisite
        // is present.
        locked = !progress.ListContains<TutorialKey>(ProgressID.playerTutorial, prereqKey);
        if (!locked)
            progress.ProgressChangeEvent -= ProgressChanged;
    }

    private void OnDestroy()
    {
        // Skipped while the game is exiting; otherwise unsubscribes a button destroyed before it
        // was unlocked.
        if (prereqKey != TutorialKey.NONE && !QuateVia.Game.Exited && progress != null)
            progress.ProgressChangeEvent -= ProgressChanged;
    }

    private void DetermineTutorialObjectsActive()
    {
        try
        {
            bool active = isClickableMethod() && !locked;
            // Unchanged since the last frame: return so listeners are not added again on every
            // Update.
            if (tutorialObjectsActive == active)
                return;

            tutorialObjectsActive = active;
            if (tutorialObjectsActive)
                AddClickListener();
            else
                RemoveClickListener();

            // Hint objects are instantiated once, on first activation, as children of this button,
            // and afterwards only switched on and off.
            if (tutorialObjectsActive && tutorialObjectInstances == null)
            {
                tutorialObjectInstances = new GameObject[tutorialObjectPrefabs.Length];
                for (int i = 0; i < tutorialObjectPrefabs.Length; i++)
                {
                    if (tutorialObjectPrefabs[i] == null)
                        throw new ArgumentNullException("Tutorial prefab (index " + i + ") not set for tutorial button " + gameObject.name);

                    tutorialObjectInstances[i] = Instantiate<GameObject>(tutorialObjectPrefabs[i]);
                    if (tutorialObjectInstances[i] == null)
                        throw new InvalidOperationException("Unable to instantiate tutorial object prefab " + tutorialObjectPrefabs[i] + " for tutorial button " + gameObject.name);

                    tutorialObjectInstances[i].transform.SetParent(transform, false);
                }
            }

            if (tutorialObjectInstances != null)
            {
                foreach (GameObject instance in tutorialObjectInstances)
                    instance.SetActive(tutorialObjectsActive);
            }
        }
        catch (Exception e)
        {
            // Errors are logged, not thrown; as tutorialObjectsActive is already updated, a
            // failing setup is logged once per change of state rather than every frame.
            Debug.LogException(e);
        }
    }

    private void Update()
    {
        DetermineTutorialObjectsActive();
    }

    public void OnClickEvent(MouseEvent e)
    {
        RemoveClickListener();
        Close();
    }

    public void OnButtonClick()
    {
        RemoveClickListener();
        Close();
    }

    public void OnToggle(bool value)
    {
        // Only switching the toggle on completes the tutorial.
        if (value)
        {
            RemoveClickListener();
            Close();
        }
    }

    private void Close()
    {
        // Records the key before destroying hints and this component, so any later OnEnable with
        // this key destroys itself straight away.
        PlayerHandler.CurrentPlayer.progress.AddToList<TutorialKey>(ProgressID.playerTutorial, key, true);
        foreach (GameObject instance in tutorialObjectInstances)
            Destroy(instance);
        Destroy(this);
    }

    private void SetIsClickableMethod()
    {
        // An EventDispatcher anywhere below takes precedence over a Selectable; AddClickListener
        // and RemoveClickListener search in the same order, so the listener sits on the element
        // whose clickability is checked.
        EventDispatcher dispatcher = GameObjectExtensions.GetComponentInChildrenRecursive<EventDispatcher>(gameObject);
        if (dispatcher != null)
        {
            isClickableMethod = new ClickableDelegate(dispatcher.IsClickable);
            return;
        }

        Selectable selectable = GameObjectExtensions.GetComponentInChildrenRecursive<Selectable>(gameObject);
        if (selectable != null)
        {
            isClickableMethod = new ClickableDelegate(selectable.IsInteractable);
            return;
        }

        if (isClickableMethod == null)
        {
            Debug.Log(name + " not clickable");
            // With neither component, hints never show.
            isClickableMethod = () => false;
        }
    }

    private void AddClickListener()
    {
        EventDispatcher dispatcher = GameObjectExtensions.GetComponentInChildrenRecursive<EventDispatcher>(gameObject);
        if (dispatcher != null)
        {
            GameObjectExtensions.AddEventListener<MouseClickedEvent>(dispatcher.gameObject, new GameEventListener<MouseClickedEvent>(OnClickEvent));
            return;
        }

        Selectable selectable = GameObjectExtensions.GetComponentInChildrenRecursive<Selectable>(gameObject);
        if (selectable != null)
        {
            // Only a Button or a Toggle gets a listener; other Selectable kinds get none.
            if (selectable is Button)
            {
                Button button = (Button)selectable;
                button.onClick.AddListener(OnButtonClick);
                return;
            }
            if (selectable is Toggle)
            {
                Toggle toggle = (Toggle)selectable;
                toggle.onValueChanged.AddListener(OnToggle);
                return;
            }
        }
    }

    private void RemoveClickListener()
    {
        EventDispatcher dispatcher = GameObjectExtensions.GetComponentInChildrenRecursive<EventDispatcher>(gameObject);
        if (dispatcher != null)
        {
            GameObjectExtensions.RemoveEventListener<MouseClickedEvent>(dispatcher.gameObject, new GameEventListener<MouseClickedEvent>(OnClickEvent));
            return;
        }

        Selectable selectable = GameObjectExtensions.GetComponentInChildrenRecursive<Selectable>(gameObject);
        if (selectable != null)
        {
            if (selectable is Button)
            {
                Button button = (Button)selectable;
                button.onClick.RemoveListener(OnButtonClick);
                return;
            }
            if (selectable is Toggle)
            {
                Toggle toggle = (Toggle)selectable;
                toggle.onValueChanged.RemoveListener(OnToggle);
                return;
            }
        }
    }
}
