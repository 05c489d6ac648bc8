/*
 * Plays a short unlock effect: an optional sound, particles tinted with Color, a pop-in scale,
 * then a move toward the "AvatarButton" object if one exists while shrinking away, and finally
 * self-destruction. Start launches the routine. The tween ids and the routine handle are kept so
 * that OnDestroy can stop whatever is still running if the object is destroyed early.
 */
using UnityEngine;
using System.Collections;
using QuateVia.sound;
using Prime31.GoKitLite;

[SelectionBase, RequireComponent(typeof(ParticleSystem), typeof(Renderer))]
public class ColorUnlockEffect : MonoBehaviour {
	public SpriteRenderer[] coloredSprites;

    public AudioClip unlockSound;
    
    Color color;

	/// <summary>
	/// Setting this retints every sprite in coloredSprites. The particle colour is read from it
	/// once when the routine starts, so it must be set before Start runs to affect the particles.
	/// </summary>
	public Color Color {
		get {
			return color;
		}
		set {
            color = value;
			for(int i = 0; i < coloredSprites.Length; ++i) {
				coloredSprites[i].color = color;
			}
		}
	}
    IEnumerator effectRoutine;
	
    /// <summary>
    /// tweenId1 is overwritten by the move tween, so OnDestroy stops only the latest tween in each
    /// slot.
    /// </summary>
    int tweenId1, tweenId2;

    void Start () {
        effectRoutine = EffectRoutine();
        StartCoroutine(effectRoutine);
	}

    void OnDestroy() {
        if(effectRoutine != null)
            StopCoroutine(effectRoutine);
		
		if(GoKitLite.instance) {
			GoKitLite.instance.stopTween(tweenId1);
			GoKitLite.instance.stopTween(tweenId2);
		}
    }

    IEnumerator EffectRoutine() {
        if(unlockSound)
            SoundEngine.Instance.Play(unlockSound, 1, 1);

        var parts = GetComponent<ParticleSystem>();
        var partsRenderer = GetComponent<ParticleSystemRenderer>();

        partsRenderer.sortingLayerID = GetComponent<Renderer>().sortingLayerID;
        // Two sorting orders below the host renderer, so the particles draw behind it.
        partsRenderer.sortingOrder = GetComponent<Renderer>().sortingOrder - 2;

		var main = parts.main;
		main.startColor = Color;

        Vector3 zeroScale = new Vector3(0.01f, 0.01f, 0.01f); 
        GoKitLite.Tween tween = GoKitLite.instance.scaleFrom(transform, 0.75f, zeroScale).setEaseFunction(GoKitLiteEasing.Elastic.EaseOut);
        tweenId1 = tween.getId();
        // The one-second wait outlasts the 0.75 s scale-in, so the pop settles before the exit
        // begins.
        yield return new WaitForSeconds(1);

        var avatarButton = GameObject.Find("AvatarButton");
        if(avatarButton) {
            tween = GoKitLite.instance.positionTo(transform, 0.5f, avatarButton.transform.position).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
            tweenId1 = tween.getId();
        }

        tween = GoKitLite.instance.scaleTo(transform, 0.5f, zeroScale).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
        tweenId2 = tween.getId();
        // 0.75 s outlasts both 0.5 s exit tweens, so they finish before Destroy.
        yield return new WaitForSeconds(0.75f);

        Destroy(gameObject);
	}
}
