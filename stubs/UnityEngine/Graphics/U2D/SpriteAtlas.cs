// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    /// <summary>
    /// A set of sprites by name. GetSprite gives a copy (a new Sprite object) of the named
    /// sprite, as Unity does; a sprite the atlas does not hold is missing art, so a blank sprite
    /// with that name.
    /// </summary>
    public class SpriteAtlas : Object
    {
        internal readonly List<Sprite> Sprites = new List<Sprite>();

        public SpriteAtlas()
        {
        }

        public Sprite GetSprite(string name)
        {
            foreach (Sprite sprite in Sprites)
            {
                if (sprite != null && sprite.name == name)
                {
                    Sprite copy = Sprite.Create(sprite.texture, sprite.rect,
                        new Vector2(sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height), sprite.pixelsPerUnit);
                    copy.name = sprite.name + "(Clone)";
                    return copy;
                }
            }
            Sprite blank = new Sprite();
            blank.name = name + "(Clone)";
            return blank;
        }

    }
}
