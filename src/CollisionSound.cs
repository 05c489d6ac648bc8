/// <summary>
/// On each collision start, plays the assigned clip through the shared sound engine, and does
/// nothing when no clip is set.
/// </summary>
public class CollisionSound : UnityEngine.MonoBehaviour {
	
	public UnityEngine.AudioClip sound;
	
	private void OnCollisionEnter(UnityEngine.Collision c) {
		if(sound != null) {
			QuateVia.sound.SoundEngine.Instance.Play(sound, 1.0f, 1.0f);
		}
	}
}
