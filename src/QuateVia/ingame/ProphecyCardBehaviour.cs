/*
 * Trial card that spawns a wisp object when used and ties its lifetime to the trial count. Use
 * checks CanUse, prefers the game module's wisp prefab, and gives the wisp one active star per
 * remaining trial. At each counted trial end, the wisp's target is reset and one star removed. On
 * expiry, the wisp is told to expire and the card's use ends.
 */
using UnityEngine;
using QuateVia.levelselector.map;
using QuateVia.player;
using QuateVia.ingame;

namespace QuateVia.ingame
{
	public class ProphecyCardBehaviour : ExpiringTrialCardBehaviour
	{
		private const string WISP_FROM_CARD_NAME = "WispFromCard";
		public GameObject wispPrefab;
	    private GameObject wisp;

	    /// <summary>
	    /// Set only by a successful Use; the base class ignores trial start and finish events until
	    /// it is true.
	    /// </summary>
	    private bool cardUsed = false;

	    protected override bool CardUsed
	    {
	        get { return cardUsed; }
	    }

		public override bool Use ()
		{
			bool retval = CanUse ();
			if (retval) {

				// The game module's prefab, when assigned, replaces the one set on the card.
				if (gameModule.wispPrefab) {
					wispPrefab = gameModule.wispPrefab;
				}
				
	            Camera cam = Camera.main;
	            if (cam.orthographic) {
	               // With an orthographic camera, the pointer position becomes the spawn point,
	               // with z flattened to 0. Otherwise the prefab's own position is used.
	               Vector3 pos = CameraExtensions.MouseToWorldPoint(cam, cam.nearClipPlane);
	                wisp = Instantiate(wispPrefab, new Vector3(pos.x, pos.y, 0f), Quaternion.identity);
	            } else {
	                wisp = Instantiate(wispPrefab);
	            }
	            
	            wisp.name = WISP_FROM_CARD_NAME;
	            wisp.GetComponent<Wisp>().ActiveStars = durationInTrials;

	            cardUsed = true;
			}

			return retval;
		}

	    protected override void OnExpire() {
	        wisp.GetComponent<Wisp>().Expire();
	        wisp = null;
	        
	        base.OnExpire();
	    }

	    protected override void OnTrialEnded(out bool reduceDurationOnTrial) {
	        var wispComp = wisp.GetComponent<Wisp>();
	        wispComp.ResetTarget();
	        wispComp.ActiveStars = wispComp.ActiveStars - 1;
	        base.OnTrialEnded(out reduceDurationOnTrial);
	    }
	}
}
