/*
 * Runs the frog game's scripted sequences as Unity coroutines that drive the sibling FrogGame
 * component fetched in Awake. The level-end sequence steps the frog's frame, bubbles, sounds and
 * hopping values on timed waits while endCinematicPlaying is true. A skip button polls
 * startCinematicPlaying. Clicking it clears that flag, snaps the character, ground, grass and frog
 * to their in-game placement, stops the character's interpolation and this object's AudioSource,
 * and calls cinematicEndListener. MusicFadeOut lowers that same AudioSource to silence over a
 * given time.
 */
using QuateVia.game;
using QuateVia.sound;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuateVia.ingame.froggame
{
	[RequireComponent (typeof(FrogGame))]
	public class FrogGameCinematic : Cinematic
	{
		public ParticleSystem burbBubbles;

		FrogGame module;
		internal bool startCinematicPlaying = false;
		internal bool endCinematicPlaying = false;

		public AudioClip cheering;

		// Use this for initialization
		void Awake () 
		{
			module = GetComponent<FrogGame> ();
		}

		internal IEnumerator LevelEndCinematic ()
        {
			// The flag stays set across all waits below, 1.5 + 1 + 0.6 × 3 + 2 = 6.3 seconds, and
			// is cleared only on the last step.
			endCinematicPlaying = true;
			yield return new WaitForSeconds (1.5f);
			module.frogFrame = FrogGame.FrogFrames.EAT;
			if (burbBubbles != null) {
				burbBubbles.gameObject.SetActive (true);
			}
			SoundEngine.Instance.Play (module.burb, 0.5f, 1f);
			yield return new WaitForSeconds (1f);
            var avatar = module.character.GetComponentInChildren<QuateVia.avatar.PlayerAvatar>();
			module.frogFrame = FrogGame.FrogFrames.IDLE;
            module.PlayVictorySequence(true, avatar.GetAnimator(), "End", true);
			SoundEngine.Instance.Play (cheering, 1f, 1f);
			module.frogHopping = true;
			module.hoppingGravity = 6.325f;
			// Horizontal hop speed ramps 0, 0.5, 1, 2 at 0.6-second steps, and jumpSpeed is raised
			// for the final 2 seconds before hopping stops.
			module.frogMoveDirection.x = 0;
			yield return new WaitForSeconds (0.6f);
			module.frogMoveDirection.x = 0.5f;
			yield return new WaitForSeconds (0.6f);
			module.frogMoveDirection.x = 1;
			yield return new WaitForSeconds (0.6f);
			module.frogMoveDirection.x = 2;
			module.jumpSpeed = 6.5f;
			yield return new WaitForSeconds (2f);
			module.frogHopping = false;
			endCinematicPlaying = false;
		}

		private IEnumerator CreateCinematicSkipButton ()
		{
			var skipButton = Instantiate(Resources.Load ("graphics/controls2/SkipButton_old")) as GameObject;
			skipButton.AddEventListener<MouseDownEvent>((MouseDownEvent e) => {
				Destroy(skipButton);
				StartCoroutine(SkipCinematic());
			});
			// Polls once per frame, so the button is removed on the first frame after the start
			// cinematic stops playing.
			while(startCinematicPlaying) {
				yield return null;
			}
			Destroy(skipButton);
		}

		IEnumerator SkipCinematic()
		{
			startCinematicPlaying = false;
			// The flag is cleared before this wait, so the snapping below runs only after the
			// current frame has finished.
			yield return new WaitForEndOfFrame ();
			var frog = module.frog;
			var character = module.character;
			character.transform.position = new Vector3 (module.characterStartX, module.characterYInGame, character.transform.position.z);
			character.transform.rotation = Quaternion.Euler (module.characterRotationInGame);
			character.transform.localScale = module.characterScaleInGame;
            module.frontGround.transform.position = new Vector3 (module.frontGround.transform.position.x, module.frontGroundY, module.frontGround.transform.position.z);
			module.bgGrass.transform.position = new Vector3 (module.bgGrass.transform.position.x, module.bgGrassY, module.bgGrass.transform.position.z);
			frog.transform.position = new Vector3 (frog.transform.position.x, module.frogYInGame, frog.transform.position.z);
			character.GetComponent<Interpolation>().StopAll();
            GetComponent<AudioSource> ().Stop();
			cinematicEndListener();
		}

		internal IEnumerator MusicFadeOut(float t)
		{
			var musicStartVolume = GetComponent<AudioSource> ().volume;
			float timeFaded = 0f;
			while (timeFaded < t) {
				// Example: with t = 2 and a start volume of 0.8, after 1 second the volume is
				// Lerp(0.8, 0, 0.5) = 0.4.
				GetComponent<AudioSource> ().volume = Mathf.Lerp (musicStartVolume, 0, timeFaded / t);
				timeFaded += Time.deltaTime;
				yield return null;
			}
			// The loop can exit with timeFaded just short of t, so the volume is set to exactly
			// zero here.
			GetComponent<AudioSource> ().volume = 0;
		}
	}
}
