using System;
using System.Text;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Abstract base class for PIN code menus
    /// </summary>
    public abstract class PINBaseMenu : BaseMenu
    {
        /// <summary>
        /// Spriting and confirm controls shared by every PIN dialog; subclasses pick the images
        /// from the seeded random.
        /// </summary>
        [Header("PIN code base menu")]
        [SerializeField]
        protected SpriteCollection spriteCollection;
        [SerializeField]
        protected Button doneButton;

        /// <summary> For which PIN this is used </summary>
        public PINType pinType;

        public enum DialogPurpose
        {
            SetPassCode, VerifyPassCode
        }

        public DialogPurpose dialogPurpose { get; set; }

        /// <summary> Callback when pin code has been set or cancelled </summary>
        public delegate void CodeAppliedDelegate( string code );

        /// <summary> Called when pin code has been set or cancelled </summary>
        public CodeAppliedDelegate codeAppliedListener;

        /// <summary> Set if dialog is used to verify given code &amp; exit if the code is gotten correctly  </summary>
        public string PassCodeToVerify { get; set; }

        /// <summary> Random seed based on users creation date so pin images are always the same for each user and PIN type </summary>
        protected long seed;

        /// <summary> Callback when initializing this dialog. </summary>
        internal virtual void Init( long seed, string caption )
        {
            // Dropped on every Init so a listener from an earlier showing never fires; callers
            // must assign it after calling Init.
            this.codeAppliedListener = null;

            // With a seed in DateTime ticks (10,000,000 per second) this keeps whole seconds. Any
            // seed below 10,000,000 becomes 0, which GetRandom treats as unset.
            this.seed = seed / 10000000L;
            Debug.Log( "Using PIN seed " + this.seed );

            // Runs after the seed is stored, so any image choice made through GetRandom uses the
            // new seed.
            RandomizeImages();
        }

        /// <summary> Callback when this dialog has been confirmed </summary>
        public abstract void Apply();

        /// <summary> Callback for randomizing dialog images </summary>
        protected abstract void RandomizeImages();

        public virtual void Cancel()
        {
            BackToPreviousMenu();

            // A null code tells the listener the dialog was cancelled. Clearing it makes the
            // callback fire at most once.
            if (codeAppliedListener != null)
            {
                codeAppliedListener( null );
                codeAppliedListener = null;
            }
        }

        /// <summary>
        /// One builder is reused per dialog. Each call clears it, so text from an earlier call is
        /// lost.
        /// </summary>
        StringBuilder sb;
        protected StringBuilder GetPassCodeBuilder()
        {
            if (sb == null)
            {
                sb = new StringBuilder();
            }
            else
            {
                sb.Length = 0;
            }

            // Codes are prefixed with the numeric PIN type, e.g. type 1 gives "1_...".
            // GetPINTypeForPassCode reads only the first character, so only types 0 to 9
            // round-trip.
            sb.Append( (int) pinType );
            sb.Append( '_' );

            return sb;
        }

        /// <summary> 
        /// Creates a System.Random for getting consistent random values based on the current user's seed
        /// </summary>
        protected System.Random GetRandom()
        {
            // if for some reason this hasn't been set, use users created timestamp ticks as the seed
            if (this.seed == 0 && QuateVia.player.PlayerHandler.CurrentPlayer != null)
            {
                this.seed = QuateVia.player.PlayerHandler.CurrentPlayer.createdTimeStamp.Ticks;
            }

            // Folds the long seed into int range for System.Random. A new instance is made on
            // every call, so each call restarts the same sequence.
            int seedInt = (int) ( this.seed % Int32.MaxValue );
            System.Random useRand = new System.Random( seedInt );

            return useRand;
        }

        public static string GetMenuPrefabForPINType( PINType pinType )
        {
            switch (pinType)
            {
                // Returns null for unknown types, so callers must check before opening a menu.
                default:
                    Debug.LogError( "Unsupported PIN type: " + pinType.ToString() + ", no menu to handle that!" );
                    return null;
                case PINType.Default:
                    return "PlayerCodeDialog";
                case PINType.HousePassCode:
                    return "HousePassCode";
            }
        }

        public static PINType GetPINTypeForPassCode( string passCode )
        {
            PINType pinType = PINType.Default;

            // Codes without '_' are treated as Default.
            if (passCode.Contains( "_" ))
            {
                pinType = (PINType)( passCode[0] - '0');
            }

            return pinType;
        }
    }
}
