/*
 * Looks up interface instruction sounds by the name of their InstructionSound value and returns
 * them as loaded objects, AudioClips, clip lists or a RandomSound from ResourceList. The clip
 * methods go through GetInstruction, which yields null for UNDETERMINED or a missing resource, so
 * a single lookup gives null rather than an exception.
 */
using QuateVia;
using QuateVia.sound;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuateVia.game 
{
	/// <summary>
	/// Loads instruction sounds (interface AudioClips and random sounds) from resources
	/// </summary>
	public class SoundInstructor 
    {
        public static UnityEngine.Object GetInstruction(InstructionSound instructionSound)
        {
            if (instructionSound == InstructionSound.UNDETERMINED)
                return null;

            // The enum member name becomes the file name, e.g. a member X maps to
            // \sound\interface\X.ogg.
            string path = "\\sound\\interface\\" + instructionSound + ".ogg";

            if (!ResourceList.Instance.Exists(path))
                return null;

            return ResourceList.Instance.GetResource(path, true);
        }

		public static List<AudioClip> CreateInstructionsClips(IList<InstructionSound> instructionSounds)
		{
			// A null or empty list throws, but sounds that fail to load are skipped, so the result
			// can be shorter than the input or empty.
			if (instructionSounds == null || instructionSounds.Count <= 0)
				throw new ArgumentException("No arguments");
			

			var clips = new List<AudioClip>();
			foreach(var instructionSound in instructionSounds)
			{
                var currentClip = CreateInstructionClip(instructionSound);
                if (currentClip != null)
                    clips.Add(currentClip);
			}
			return clips;
		}

        public static AudioClip CreateInstructionClip(InstructionSound instructionSound)
        {
            var obj = SoundInstructor.GetInstruction(instructionSound);
            if (obj != null)
                return obj as AudioClip;
            return null;
        }

        public static RandomSound CreateInstruction(InstructionSound instructionSound)
        {
            if (instructionSound == InstructionSound.UNDETERMINED)
                return null;
            // Here the folder has no leading backslash and the name is passed separately, without
            // an extension.
            return ResourceList.Instance.GetRandomSound("sound\\interface\\", instructionSound.ToString());
        }

        /// <summary>
        /// Falls back to defaultSound only when the first lookup gives null.
        /// </summary>
        public static AudioClip CreateInstructionClip(InstructionSound instructionSound, InstructionSound defaultSound)
        {
            var result = CreateInstructionClip(instructionSound);
            if (result == null)
                result = CreateInstructionClip(defaultSound);
            return result;
        }

	}
}
