/*
 * Plays a scripted attack on a map object. The fighter is pointed at the target through its
 * WalkAroundQuest, its click handler is disabled, and a coroutine plays attack animations with
 * sounds and particle bursts on the target. Afterwards the walker target is cleared, clicking is
 * re-enabled, fightComplete is invoked and any ToggleQuest on the target is set to state 1. While
 * a fight runs, the saved data holds the target's map object ID, so loading starts the fight again
 * against that object.
 */
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using System.Collections;
using UnityEngine;

public class FightAI : SaveableScript
{
    public bool fighting;
    public UnityEngine.Events.UnityEvent fightComplete;

    IdentifiableMapObject target;

    void Start()
    {
    }


    void Update()
    {
    }

    public void Fight(IdentifiableMapObject target)
    {
        Debug.Log("Fight " + target.name);
        //move close to antagonist
        fighting = true;
        this.target = target;

        var walker = GetComponent<WalkAroundQuest>();
        walker.target = target.GetComponent<IdentifiableMapObject>();

        var clickable = GetComponent<MapObjectClickable>();
        if (clickable != null)
            clickable.enabled = false;

        StartCoroutine(FightSequence(target));
    }

    IEnumerator FightSequence(IdentifiableMapObject target)
    {
        var walker = GetComponent<WalkAroundQuest>();
        Animator anim = GetComponentInChildren<Animator>();
        ParticleSystem particles = target.GetComponentInChildren<ParticleSystem>();
        AudioSource soundEffect = target.GetComponent<AudioSource>();

        // There are two rounds of three attacks, and each attack takes 0.6 s: 0.3 s wind-up and
        // 0.3 s after the hit. The whole sequence takes about 3.6 seconds and emits 60 particles.
        for (int i = 0; i < 2; i++)
        {
            anim.SetTrigger("Attack3");
            yield return new WaitForSeconds(0.3f);
            // The sound and particles come from the target, so the hit effects play where the
            // target stands.
            soundEffect.Play();
            particles.Emit(10);
            yield return new WaitForSeconds(0.3f);
            anim.SetTrigger("Attack2");
            yield return new WaitForSeconds(0.3f);
            soundEffect.Play();
            particles.Emit(10);
            yield return new WaitForSeconds(0.3f);
            anim.SetTrigger("Attack1");
            yield return new WaitForSeconds(0.3f);
            soundEffect.Play();
            particles.Emit(10);
            yield return new WaitForSeconds(0.3f);

        }

        walker.target = null;

        var clickable = GetComponent<MapObjectClickable>();
        if (clickable != null)
            clickable.enabled = true;

        // Fighting is cleared before fightComplete runs and before the target's quest state
        // changes, so listeners already see the fight as over.
        fighting = false;
        if (fightComplete != null)
        {
            fightComplete.Invoke();
        }

        var targetToggle = target.GetComponent<ToggleQuest>();
        if (targetToggle != null)
        {
            targetToggle.SetQuestState(1);
        }
    }

    public override byte[] SerializeBytes()
    {

        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
            using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream))
            {

                writer.Write(0);
                // Layout is version int 0, then a bool, then the target's mapObjectID only when
                // the bool is true; the reader uses the same order.
                writer.Write(fighting && target != null);
                if (fighting && target != null)
                {
                    writer.Write(target.mapObjectID);

                }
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
                    bool fight = reader.ReadBoolean();

                    if (fight)
                    {
                        int hunterID = reader.ReadInt32();
                        // On load the target is looked up by ID, and a match replays the whole
                        // fight sequence from the start.
                        target = AdventureMap.Instance.FindMapObjectByID(hunterID);

                        if (target != null)
                        {
                            Fight(target);
                        }
                        else
                            fight = false;
                    }

                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
