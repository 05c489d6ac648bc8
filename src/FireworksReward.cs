/*
 * Runs a fireworks reward module: on start it launches the fireworks coroutine and sets the active
 * avatar's Animator "Dance" bool. The coroutine spawns 50 pooled fireworks one second apart, waits
 * three more seconds and then exits the module, which stops all tweens and coroutines and starts
 * the next module.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia;
using QuateVia.avatar;
using QuateVia.ingame;
using Prime31.GoKitLite;
using UnityEngine;
using TMPro;

public class FireworksReward : GameModule
{
    public GameObject fireworkPrefab;
    public Transform fireworkParent;
    public TMP_Text text;
    
    // Use this for initialization
    void Start ()
    {
        StartCoroutine(FireworksRoutine());

        var playerAvatar = PlayerAvatar.FindActivePlayerAvatar();
        if (playerAvatar != null)
        {
            Animator anim = playerAvatar.GetComponentInChildren<Animator>();
            anim.SetBool("Dance", true);
        }
    }

    private IEnumerator FireworksRoutine()
    {
        var wait = new WaitForSeconds(1);
        // Fifty shots one second apart, so the module runs about 53 seconds in total.
        for (int i = 0; i < 50; i ++)
        {
            GameObject effect = ObjectPool.Spawn(fireworkPrefab, fireworkParent, Vector3.zero);
            Firework firework = effect.GetComponent<Firework>();
            // Pooled objects without a Firework component are spawned but not shot.
            if (firework != null)
            {
                firework.Shoot(Random.Range(7f, 10f), true);
            }
            
            yield return wait;
        }
        yield return new WaitForSeconds(3f);
        
        ExitModule();
    }

    public override bool ExitModule()
    {
        if (GoKitLite.HasInstance) GoKitLite.instance.stopAllTweens();
        
        // Also stops FireworksRoutine when ExitModule is called from elsewhere before the routine
        // finishes.
        StopAllCoroutines();
        GameHandler.Instance.StartNextModule();
        
        return true;
    }
}
