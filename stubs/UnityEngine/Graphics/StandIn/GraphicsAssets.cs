// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Makes the graphics assets that Resources.Load asks for, through the core's factory hook
    /// (not a Unity type). A texture or sprite whose file under Resources is a PNG (or JPG) is
    /// read from it (a sprite covers the whole image, pivot in the centre, 100 pixels per unit);
    /// missing art is a blank placeholder: a white 64 × 64 texture, a white 100 × 100 sprite, a
    /// white material, a shader of that name, an empty animator controller, avatar or 256 × 256
    /// render texture.
    /// </summary>
    internal static class GraphicsAssets
    {
#pragma warning disable CA2255 // The stand-in registers its factories when the assembly loads.
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Register()
        {
            Assets.RegisterFactory(typeof(Texture), (path, file) => Named(LoadTexture(file) ?? new Texture2D(), path));
            Assets.RegisterFactory(typeof(Sprite), (path, file) => Named(LoadSprite(file), path));
            Assets.RegisterFactory(typeof(RenderTexture), (path, file) => Named(new RenderTexture(), path));
            Assets.RegisterFactory(typeof(Material), (path, file) => Named(new Material(), path));
            Assets.RegisterFactory(typeof(Shader), (path, file) => Shader.Find(Path.GetFileName(path)));
            Assets.RegisterFactory(typeof(RuntimeAnimatorController), (path, file) => Named(new RuntimeAnimatorController(), path));
            Assets.RegisterFactory(typeof(Avatar), (path, file) => Named(new Avatar(), path));
        }

        private static Object Named(Object asset, string path)
        {
            asset.name = Path.GetFileName(path);
            return asset;
        }

        private static Texture2D LoadTexture(string file)
        {
            if (file == null || !File.Exists(file))
            {
                return null;
            }
            Texture2D texture = new Texture2D(2, 2);
            return texture.LoadImage(File.ReadAllBytes(file)) ? texture : null;
        }

        private static Sprite LoadSprite(string file)
        {
            Texture2D texture = LoadTexture(file);
            if (texture == null)
            {
                return new Sprite();
            }
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
