/*
 * Holds a named set of levels, optional default settings and rewards, and makes deep copies of it.
 * Renaming the stream pushes the new name onto every level it holds. DeepCopy() builds a new
 * instance through the private constructor and then clones each level into it. The overload
 * instead copies into an existing stream and leaves that stream's name alone.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;

namespace QuateVia.levels
{
    /**
     * GameLevelStream serves as a means to designate alternative content for a given game. Streams can include their own configurations of levels,
     * settings, and rewards. Given the subjective nature of reading, different students will benefit from different levels, period.
     */
    public class GameLevelStream : IDeepCopyable<GameLevelStream>
    {

        private string _streamName;

        public string streamName
        {
            get { return _streamName; }
            // An unchanged name returns early, so the levels are not walked again.
            set
            {
                if (_streamName == value) return;
                _streamName = value;
                for (int i = 0; i < streamLevels.Count; i++)
                {
                    streamLevels[i].StreamName = _streamName;
                }
            }
        }

        public string description;

        public LevelSettings streamDefaultSettings;

        public List<int> streamRewards;

        public List<GameLevel> streamLevels = new List<GameLevel>();

        public GameLevelStream(string name)
        {
            // Field initializers run before this body, so streamLevels already exists and is
            // empty, and the setter's loop does nothing here.
            streamName = name;
        }

        /// <summary>
        /// Copies only the name, description and settings. DeepCopy() adds the cloned levels
        /// afterwards.
        /// </summary>
        private GameLevelStream(GameLevelStream originalStream)
        {
            streamName = originalStream.streamName;
            description = originalStream.description;
            if (originalStream.streamDefaultSettings != null)
            {
                streamDefaultSettings = originalStream.streamDefaultSettings.DeepCopy();
            }
        }

        public GameLevelStream DeepCopy()
        {
            GameLevelStream stream = new GameLevelStream(this);
            for (int i = 0; i < streamLevels.Count; i++)
            {
                GameLevel copiedLevel = streamLevels[i].DeepCopy();
                stream.streamLevels.Add(copiedLevel);
            }
            return stream;
        }

        public void DeepCopy(GameLevelStream copiedStream)
        {
            copiedStream.description = description;
            // When this stream has no settings, the target keeps its own instead of getting null.
            if(streamDefaultSettings != null)
            {
                copiedStream.streamDefaultSettings = streamDefaultSettings.DeepCopy();
            }
            // Clearing first replaces the target's levels rather than appending to them.
            copiedStream.streamLevels.Clear();
            for(int i = 0; i < streamLevels.Count; i++)
            {
                GameLevel copiedLevel = streamLevels[i].DeepCopy();
                copiedStream.streamLevels.Add(copiedLevel);
            }
        }

        public GameLevel FindLevel(string levelName)
        {
            // A colon marks a full name: "x:y" is matched against FullName and "y" against
            // LevelName, ignoring case. The first match wins, and null is returned when nothing
            // matches.
            bool fullName = levelName.Contains(":");
            for(int i = 0; i < streamLevels.Count; i++)
            {
                GameLevel level = streamLevels[i];
                if (fullName && level.FullName.Equals(levelName, StringComparison.InvariantCultureIgnoreCase) ||
                    !fullName && level.LevelName.Equals(levelName, StringComparison.InvariantCultureIgnoreCase))
                    return level;
            }
            return null;
        }
    }
}
