using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Factory whose objects are placed in the scene beforehand instead of being created per trial.
/// </summary>
public class DummyItemFactory : ItemFactory
{
    [Header("DummyItemFactory")]
    [Tooltip("This list contains the initial trial objects in a trial. This value is usefull if the trial objects are persistens and we want them to stay in active trial pool")]
    // This list contains the initial trial objects in a trial. This value is usefull if the trial objects are persistens and we want them to stay in active trial pool
    public List<BaseTrialObject> initialActiveTrialObjects = new List<BaseTrialObject>();

    private void Start()
    {
        // Objects that already exist start in the active pool, so persistent items are counted as
        // active from the first trial.
        activeTrialObjects.AddRange( initialActiveTrialObjects );
    }
}
