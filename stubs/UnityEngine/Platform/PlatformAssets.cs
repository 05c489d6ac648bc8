// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code. Not a Unity type: makes the
// platform part's assets for Resources.Load through the core's UnityEngine.StandIn.Assets hook.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine.Audio;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Asset factories, registered when the assembly loads:
    /// - AudioClip: a .wav file under Resources is decoded into its samples; any other sound file
    ///   (.ogg, .mp3, …) or a missing one gives a silent placeholder clip (0.5 s, mono, 44100 Hz).
    /// - AudioMixer: a text file "&lt;name&gt;.mixer" lists the mixer's groups and snapshots, one a
    ///   line ("group: Master/Effects", "snapshot: Silent"); without one the mixer is a placeholder
    ///   that makes any group or snapshot that is asked for.
    /// </summary>
    internal static class PlatformAssets
    {
        [ModuleInitializer]
        internal static void Register()
        {
            Assets.RegisterFactory(typeof(AudioClip), MakeClip);
            Assets.RegisterFactory(typeof(AudioMixer), MakeMixer);
        }

        internal static Object MakeClip(string resourcePath, string file)
        {
            string name = Path.GetFileName(resourcePath ?? "");
            if (file != null && string.Equals(Path.GetExtension(file), ".wav", StringComparison.OrdinalIgnoreCase))
            {
                AudioClip decoded = AudioClip.FromWav(name, File.ReadAllBytes(file));
                if (decoded != null)
                {
                    return decoded;
                }
            }
            return AudioClip.CreatePlaceholder(name);
        }

        internal static Object MakeMixer(string resourcePath, string file)
        {
            string name = Path.GetFileName(resourcePath ?? "");
            if (file == null || !string.Equals(Path.GetExtension(file), ".mixer", StringComparison.OrdinalIgnoreCase))
            {
                return AudioMixer.CreatePlaceholder(name);
            }
            var groups = new List<string>();
            var snapshots = new List<string>();
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string key = line.Substring(0, colon).Trim().ToLowerInvariant();
                string value = line.Substring(colon + 1).Trim();
                if (key == "group" && value.Length > 0)
                {
                    groups.Add(value);
                }
                else if (key == "snapshot" && value.Length > 0)
                {
                    snapshots.Add(value);
                }
            }
            return new AudioMixer(name, groups, snapshots);
        }
    }
}
