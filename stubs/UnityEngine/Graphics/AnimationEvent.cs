// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>An event on a clip, with the parameters it passes to the function it names.</summary>
    public sealed class AnimationEvent
    {
        public AnimationEvent()
        {
            functionName = string.Empty;
            stringParameter = string.Empty;
            messageOptions = SendMessageOptions.RequireReceiver;
        }

        public float time { get; set; }

        public string functionName { get; set; }

        public string stringParameter { get; set; }

        public float floatParameter { get; set; }

        public int intParameter { get; set; }

        public Object objectReferenceParameter { get; set; }

        public SendMessageOptions messageOptions { get; set; }

        public AnimationState animationState { get; internal set; }

        public AnimatorStateInfo animatorStateInfo { get; internal set; }

        public AnimatorClipInfo animatorClipInfo { get; internal set; }

        public bool isFiredByLegacy
        {
            get { return animationState != null; }
        }

        public bool isFiredByAnimator
        {
            get { return animationState == null; }
        }
    }
}
