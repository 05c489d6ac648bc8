/*
 * Lets one map creature chase others. HuntThis is called on the prey: it finds the named hunter's
 * HuntAI and queues the prey's map ID there. Each frame Update resolves the first queued ID
 * through the adventure map and makes the WalkAroundQuest follow it. Within huntDistance on the
 * ground plane, the hunter drops the target, restores its NavMeshAgent stopping distance and
 * clicking, and raises huntEvent with the prey. IDs that no longer resolve are dropped, and only
 * the queue of IDs is saved.
 */
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Marked serializable so the event, with its map object argument, can be wired in the Unity
/// Inspector.
/// </summary>
[System.Serializable] public class HuntEvent : UnityEngine.Events.UnityEvent<IdentifiableMapObject> { }

public class HuntAI : SaveableScript
{
    WalkAroundQuest walker;
    IdentifiableMapObject currentTarget;
    public HuntEvent huntEvent;

    /// <summary>
    /// Holds the agent's stopping distance from before hunting began, so RestoreState can put it
    /// back.
    /// </summary>
    float stopDistanceWas;

    List<int> huntObjects = new List<int>();
    public float huntDistance = 1;

    FightAI fighter;

    private void Start()
    {
        walker = GetComponent<WalkAroundQuest>();
        fighter = GetComponent<FightAI>();
    }

    private void Update()
    {
        if (walker != null && huntObjects.Count > 0)
        {
            if (currentTarget == null)
            {
                // No new target is picked while an attached FightAI is mid-fight.
                if (fighter == null || !fighter.fighting)
                {
                    currentTarget = AdventureMap.Instance.FindMapObjectByID(huntObjects[0]);

                    if (currentTarget == null)
                    {
                        huntObjects.RemoveAt(0);
                        if (huntObjects.Count == 0) //Stop hunting if there's is not things to hunt
                            RestoreState();
                    }
                }
            }
            else
            {
                walker.target = currentTarget;
                walker.followTarget = true;
                walker.WakeUp();

                Vector3 dist = walker.transform.position - currentTarget.transform.position;
                dist.y = 0;

                float sd = dist.sqrMagnitude;

                // Squared distances are compared, which avoids a square root. With huntDistance 1,
                // a flat offset of (0.6, 0.7) gives 0.85, which is below 1, so the hunt ends.
                if (sd < huntDistance*huntDistance)
                {
                    //fight event
                    IdentifiableMapObject toHunt = currentTarget;
                    // Target and queue entry are cleared before huntEvent fires, so any handler
                    // sees this hunt as already finished.
                    currentTarget = null;
                    huntObjects.RemoveAt(0);
                    walker.target = null;
                    RestoreState();
                    huntEvent.Invoke(toHunt); //Tell that this object is ready to hunt
                }
            }
        }
    }

    void RestoreState()
    {
        NavMeshAgent agent = GetComponent<NavMeshAgent>();
        agent.stoppingDistance = stopDistanceWas;

        MapObjectClickable clickable = GetComponent<MapObjectClickable>();
        if (clickable != null)
            clickable.enabled = true;
    }

    //called by other hunters through reference
    public void HuntThis(string hunterObjectName)
    {
        // The hunter is looked up by object name, and this object is passed on as the prey to
        // queue.
        HuntAI hunter = hunterObjectName.FindApproximate().GetComponent<HuntAI>();
        hunter.StartHunting(this);
    }

    void StartHunting(HuntAI target)
    {
        huntObjects.Add(target.GetComponent<IdentifiableMapObject>().mapObjectID);
        Debug.Log(name + " hunts " + target.name);


        NavMeshAgent agent = GetComponent<NavMeshAgent>();
        // Saves the current stopping distance before setting it to huntDistance, so the agent
        // halts at hunting range.
        stopDistanceWas = agent.stoppingDistance;
        agent.stoppingDistance = huntDistance;

        MapObjectClickable clickable = GetComponent<MapObjectClickable>();
        if (clickable != null)
            clickable.enabled = false;
    }


    public override byte[] SerializeBytes()
    {

        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
            using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream))
            {

                writer.Write(0);
                // Layout is version 0, then the count, then each ID in queue order.
                writer.Write(huntObjects.Count);

                for (int i = 0; i < huntObjects.Count; i++)
                    writer.Write(huntObjects[i]);
            }
            return stream.ToArray();
        }
    }

    public override void DeserializeBytes(byte[] bytes)
    {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes))
        {
            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream))
            {
                try
                {
                    int version = reader.ReadInt32();

                    int hunterCount = reader.ReadInt32();

                    // The queue is replaced, not appended to, so loaded IDs take over from any
                    // entries already present.
                    huntObjects = new List<int>();

                    for (int i = 0; i < hunterCount; i++)
                        huntObjects.Add(reader.ReadInt32());



                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
