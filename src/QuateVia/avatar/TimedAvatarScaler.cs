/*
 * Temporarily multiplies the scale of the active player avatar, or its head, for a set number of
 * minutes and then restores it, smoothing both changes with a SmoothStep transition that Update
 * advances. StartScaler fills the proto data, finds the avatar and runs ScaleToSizeAndBack, which
 * saves the start time to player progress, lets the current game module change or veto the
 * multiplier, applies it, waits, then scales back and destroys the component. On each single scene
 * load the scaler finds the new avatar and reapplies the stored multiplier through
 * RefreshAvatarScale, or removes itself when the player changed or the duration ran out. The
 * transition field is the state that the coroutine and Update share.
 */
using System.Collections;
using QuateVia;
using QuateVia.Protobuf;
using UnityEngine;
using QuateVia.ValtaNix.serialization;
using QuateVia.player;
using UnityEngine.SceneManagement;

namespace QuateVia.avatar
{
    [DisallowMultipleComponent]
    public class TimedAvatarScaler : MonoBehaviour
    {
        /// <summary>
        /// Seconds used for both the grow and the shrink transitions; the five-argument StartScaler
        /// overwrites it.
        /// </summary>
        public float transitionDuration = 1.5f;
        /// <summary>
        /// Holds the multiplier, duration in minutes, body part and start timestamp, and is saved
        /// as the avatarScalerData progress setting while scaling is active.
        /// </summary>
        ProtoTimedAvatarScaler _protoData;
		bool doTransitions = true;

        GameObject avatar;
        Transform targetTransform;

        /// <summary>
        /// Scale of the target before multiplying; CleanUp and the shrink transition restore it.
        /// </summary>
        Vector3 initialScale;

		/// <summary>
		/// A struct whose default has active false, so Update does nothing until one is assigned;
		/// assigning a new one drops any running transition without calling its finish action.
		/// </summary>
		ScalerTransition transition;

		/// <summary>
		/// Set when the coroutine starts and compared with the current player on every scene load.
		/// </summary>
		long playerId;
		int scaleStartedOnFrame; //Can be used to prevent the case where the scaler starts the two-way transition again when game scene is loaded
		/// <summary>
		/// Module that was offered the scale; it gets OnAvatarScaleFinished on destroy unless a
		/// scene load cleared it first.
		/// </summary>
		IAvatarScaler lastGameModule;

        public ProtoTimedAvatarScaler ProtoData
        {
            get { return _protoData; }
            set { _protoData = value; }
        }

        public bool DoTransitions
        {
            get { return doTransitions; }
            set { doTransitions = value; }
        }

		void Awake()
		{
			// Subscribed here and removed in OnDestroy, because SceneManager.sceneLoaded is static
			// and would otherwise keep calling a destroyed component.
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		void OnDestroy()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			CleanUp();//Set the scale back to default so it can accumulate correctly in refresh from other scalers

			if (lastGameModule != null)
			{
				lastGameModule.OnAvatarScaleFinished();
			}
		}

		private void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
		{
			// Additive loads keep the current avatar, so only single loads need a refresh.
			if (loadMode != LoadSceneMode.Single)
				return;
			if (Time.frameCount == scaleStartedOnFrame)
			{
				if(Game.IsDebugBuild)
					Debug.Log("Avatar already scaled on this frame!");
				return;
			}
			lastGameModule = null; //Prevent calling OnAvatarScaleFinished() again when this is destroyed
			// No player, or the avatar now belongs to another player, so the scale no longer
			// applies.
			if (PlayerHandler.CurrentPlayer == null || playerId != PlayerHandler.CurrentPlayer.playerID)
			{
				if(PlayerHandler.CurrentPlayer != null)
					Debug.Log("Player ID change detected: " + playerId + " vs " + PlayerHandler.CurrentPlayer.playerID + ", removing avatar scaler..");
				Destroy(this);
				return;
			}
			// Snaps any running transition to its end scale before the new avatar is measured.
			CancelTransitions(false);//Don't run callback (start shrinking again)
			// The new scene holds a new avatar instance, so the target is looked up again and the
			// multiplier is reapplied to its fresh scale.
			if (FindAvatar(false))
				RefreshAvatarScale();
			else
				Debug.Log("Avatar could not be found after changing scene, still running...");
		}

		private void RefreshAvatarScale()
		{
			initialScale = targetTransform.localScale;
			lastGameModule = global::GameModule.FindModule();
			// Times are in seconds: with startTimeStamp 100 and durationInMinutes 2, the scaler
			// expires once TotalGameTimeSeconds passes 220.
			if (PlayerHandler.CurrentPlayer.analysisData.TotalGameTimeSeconds - _protoData.startTimeStamp > _protoData.durationInMinutes *60)
			{
				//time is out, clean up and kill
				PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.avatarScalerData, DataChangeImportance.Normal);
				Destroy(this);
			}
			else
			{
				bool applyScale = true;
				Vector3 scaleMul = ProtoConversion.ProtoToVec3(_protoData.targetScaleMul);
				if (lastGameModule != null)
				{
					// The module may rewrite scaleMul through ref and returns whether any scaling
					// is applied.
					applyScale = lastGameModule.OnAvatarScale(ref scaleMul, (AvatarBodyPart)_protoData.avatarBodyPart);
				}
				if (applyScale)
				{
					// Multiplies per axis: an initial scale (1,1,1) with multiplier (2,0.5,1)
					// gives (2,0.5,1).
					Vector3 targetScale = initialScale;
					targetScale.x *= scaleMul.x;
					targetScale.y *= scaleMul.y;
					targetScale.z *= scaleMul.z;
					targetTransform.localScale = targetScale;
				}
			}
		}

        /// <summary>
        /// Uses the given avatar instead of searching for one and reapplies the stored scale at
        /// once, so _protoData must already be set.
        /// </summary>
        public void SetAvatar(GameObject avatar)
        {
            this.avatar = avatar;
            SetupTargetTransform();
			RefreshAvatarScale();
        }

        /// <summary>
        /// Keeps any proto data assigned through ProtoData; a freshly created one has a zero
        /// duration.
        /// </summary>
        public void StartScaler(bool skipScaleUpTransition = false)
        {
            if (_protoData == null)
                _protoData = new ProtoTimedAvatarScaler();

            // Without an avatar nothing starts and the component stays attached.
            if (!FindAvatar(true))
                return;
			scaleStartedOnFrame = Time.frameCount;
            StartCoroutine(ScaleToSizeAndBack(0, skipScaleUpTransition));
        }


		/// <summary>
		/// Overwrites the multiplier, duration, body part and transition time; the coroutine sets
		/// the start timestamp later.
		/// </summary>
		public void StartScaler(Vector3 targetScaleMul, float durationInMinutes, AvatarBodyPart targetBodyPart, float transitionDuration, bool skipScaleUpTransition = false)
		{
            if (_protoData == null)
                _protoData = new ProtoTimedAvatarScaler();

			_protoData.targetScaleMul = ProtoConversion.Vec3ToProto(targetScaleMul);
			_protoData.durationInMinutes = durationInMinutes;
			_protoData.avatarBodyPart = (byte)targetBodyPart;
			this.transitionDuration = transitionDuration;
			if (!FindAvatar(true))
				return;
			scaleStartedOnFrame = Time.frameCount;
			StartCoroutine(ScaleToSizeAndBack(0, skipScaleUpTransition));
		}

        private void CleanUp()
        {
            // Stops the coroutine first so that it cannot start another transition after the scale
            // is restored.
            StopAllCoroutines();
            CancelTransitions();
            // Unity's overloaded bool test is false for a destroyed avatar, and the restore is
            // skipped then.
            if (avatar) targetTransform.localScale = initialScale;
        }

		public void CancelTransitions(bool callOnFinishAction = true)
		{
			// On a default or already finished transition this returns at once, so calling it
			// repeatedly does nothing.
			transition.Finish(targetTransform, callOnFinishAction);
        }

        private bool FindAvatar(bool complain = false)
        {
			avatar = PlayerAvatar.FindActivePlayerAvatar();
            if (!avatar)
            {
                // The complain flag only controls logging; the lookup and its result are the same
                // either way.
                if (complain)
                    Debug.LogError("Avatar with tag 'Player' could not be found!");
                targetTransform = null;
                return false;
            }

            SetupTargetTransform();
            return true;
        }

        private void SetupTargetTransform()
        {
            // Only Head is searched by its enum name among the children; any other value, even an
            // unknown one, scales the whole avatar.
            switch ((AvatarBodyPart)_protoData.avatarBodyPart)
            {
                default:
                case AvatarBodyPart.Avatar:
                    targetTransform = avatar.transform;
                    break;
                case AvatarBodyPart.Head:
                    targetTransform = avatar.transform.FindTransformInChildren(((AvatarBodyPart)_protoData.avatarBodyPart).ToString());
                    if (!targetTransform)
                    {
                        Debug.LogError("Body transform '" + (AvatarBodyPart) _protoData.avatarBodyPart + "' was not found!");
                        targetTransform = avatar.transform;
                    }
                    break;
            }
        }

        private IEnumerator ScaleToSizeAndBack(float delay, bool skipScaleUpTransition)
        {
            if (!avatar)
                yield break;

			// The player is recorded before any delay, so OnSceneLoaded compares against the
			// player who started scaling.
			playerId = PlayerHandler.CurrentPlayer.playerID;

            if (delay > 0)
                yield return new WaitForSeconds(delay);

            // The timestamp is total game time plus time spent in the current module, and it is
            // written to progress right away.
            _protoData.startTimeStamp = (PlayerHandler.CurrentPlayer.analysisData.TotalGameTimeSeconds + (float)ModuleTime.instance.elapsedModuleTime.TotalSeconds);
			PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.avatarScalerData, _protoData, DataChangeImportance.Normal);
    
            bool applyScale= true;
            Vector3 scaleMul = ProtoConversion.ProtoToVec3(_protoData.targetScaleMul);
            lastGameModule = global::GameModule.FindModule();
            if (lastGameModule != null)
            {
                applyScale = lastGameModule.OnAvatarScale(ref scaleMul, (AvatarBodyPart) _protoData.avatarBodyPart);
            }
            // The scale is captured after the delay and the module call, so both the grow and the
            // shrink use the scale at that moment.
            initialScale = targetTransform.localScale;
            if (applyScale)
            {
                Vector3 targetScale = initialScale;
                targetScale.x *= scaleMul.x;
                targetScale.y *= scaleMul.y;
                targetScale.z *= scaleMul.z;

                // Skipping affects only the grow step; the later shrink still uses a transition
                // when DoTransitions is set.
                if (DoTransitions && !skipScaleUpTransition)
                    transition = new ScalerTransition(transitionDuration, initialScale, targetScale);
                else
                    targetTransform.localScale = targetScale;
            }

            // Minutes are converted to seconds, so 0.5 waits 30 seconds of scaled game time.
            yield return new WaitForSeconds(_protoData.durationInMinutes * 60);

            // The avatar was destroyed while waiting, so there is nothing left to restore.
            if (!avatar)
            {
                Destroy(this);
                yield break;
            }

            if (applyScale)
            {
                // The shrink starts from the current scale, and its finish action destroys the
                // component only after the restore completes.
                if (DoTransitions)
                    transition = new ScalerTransition(transitionDuration, targetTransform.localScale, initialScale, () => Destroy(this));
                else
                {
                    targetTransform.localScale = initialScale;
                    Destroy(this);
                }
            }
            else
            {
                Destroy(this);
            }

            // This still runs after the Destroy calls above, because Unity destroys components at
            // the end of the frame; the setting is removed as the shrink begins.
            PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.avatarScalerData, DataChangeImportance.Normal);
        }

        private void Update()
        {
            if(transition.active)
                transition.Apply(targetTransform, Time.deltaTime);
        }

        private struct ScalerTransition
        {
            public bool active;
            float timer, duration;

            Vector3 startScale;
            Vector3 endScale;
            System.Action onFinishAction;

            public ScalerTransition(float duration, Vector3 startScale, Vector3 endScale, System.Action onFinishAction = null)
            {
                active = true;
                timer = 0;
                this.duration = duration;
                this.startScale = startScale;
                this.endScale = endScale;
                this.onFinishAction = onFinishAction;
            }

            public void Apply(Transform target, float deltaTime)
            {
                timer += deltaTime;
                // With a duration of 1.5, after 0.75 seconds the ratio is 0.5 and SmoothStep gives
                // the midpoint; a zero duration finishes on the first frame.
                float ratio = timer/duration;
                if (ratio >= 1)
                {
                    Finish(target);
                }
                else
                {
                    Vector3 scale = new Vector3();

                    scale.x = Mathf.SmoothStep(startScale.x, endScale.x, ratio);
                    scale.y = Mathf.SmoothStep(startScale.y, endScale.y, ratio);
                    scale.z = Mathf.SmoothStep(startScale.z, endScale.z, ratio);

                    target.localScale = scale;
                }
            }

            public void Finish(Transform target, bool callOnFinishAction = true)
            {
                // Makes the finish action run at most once per transition.
                if (!active)
                    return;

                active = false;

				// The target can be null when no avatar was found, and only the scale write is
				// skipped then.
				if (target != null)
					target.localScale = endScale;

                if (callOnFinishAction && onFinishAction != null)
                    onFinishAction();
            }
        }
    }
}
