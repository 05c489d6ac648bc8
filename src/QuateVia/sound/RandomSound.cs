/*
 * Holds a fixed list of resource names and returns one chosen uniformly at random per call;
 * BaseSoundEngine loads the chosen name as a clip.
 */
namespace QuateVia.sound
{
    public class RandomSound
    {
        public readonly string[] sounds;

        public RandomSound(params string[] sounds)
        {
            this.sounds = sounds;
        }

        public string GetRandomSound()
        {
            var random = UnityEngine.Random.Range(0, sounds.Length);
            return sounds[random];
        }

        public override string ToString()
        {
            return sounds.ArrToString(",");
        }
    }
}
