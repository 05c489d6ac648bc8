using QuateVia.levels;
using QuateVia.ValtaNix.serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Storage for information about a group of Map Levels
    /// </summary>
    [Serializable]
    public class MapLevelProgress : ICustomSerializable
    {
        /// <summary>
        /// Separates the id from a module number in the saved name. Ids must never contain this
        /// character, or Serialize throws.
        /// </summary>
        private const char MODULE_TYPE_SEPARATOR = '|';
        private const ingame.IngameModule DEFAULT_MODULE_TYPE = ingame.IngameModule.Generic;

        /// <summary>
        /// Placement of the map pawn, relative to origo.
        /// </summary>
        [Serializable]
        public struct Pawn
        {
            /// <summary>
            /// Ekapeli ID of the game level.<br />
            /// 
            /// The string may also contain a module type. It is <br />
            /// separated with a <see cref="MODULE_TYPE_SEPARATOR"/> in that case.
            /// </summary>
            public string id;
            /// <summary>
            /// The row in which the level is.
            /// </summary>
            public int row;
            /// <summary>
            /// The column in which the level is.
            /// </summary>
            public int column;
            /// <summary>
            /// The type of level this map pawn refers to, or
            /// what was it's type when it was last saved.
            /// </summary>
            public ingame.IngameModule module;

            /// <summary>
            /// Create a new level, placed at the given position
            /// </summary>
            /// <param name="id">The Ekapeli ID for the Game Level that this Pawn refers to</param>
            /// <param name="position">The position of the Pawn relative to the Map origo</param>
            public Pawn(string id, Grid.Coordinate position)
            {
                this.id = id;
                this.row = position.Row;
                this.column = position.Column;
                this.module = DEFAULT_MODULE_TYPE;
            }

            /// <summary>
            /// Create a new Map Pawn that refers to the Game Level with the given ID. The
            /// pawn is placed to the given (row, column) position.
            /// </summary>
            /// <param name="id">The Ekapeli ID for the Game Level that this Pawn refers to</param>
            /// <param name="row">The Row at which to place the Pawn</param>
            /// <param name="column">The Column at wnich to place the Pawn</param>
            public Pawn(string id, int row, int column)
            {
                this.id = id;
                this.row = row;
                this.column = column;
                this.module = DEFAULT_MODULE_TYPE;
            }

            /// <summary>
            /// Convenience getter for <see cref="Pawn.row"/> and <see cref="Pawn.column"/>
            /// </summary>
            public Grid.Coordinate Coordinate
            {
                get
                {
                    return new Grid.Coordinate(row, column);
                }
            }
        }

        public int index;
        public int selectedLevelPawnIndex;
        public bool isSelectedLevelFinished;
        public Pawn[] levelPawns;
        public Pawn[] decoratorPawns;
        public int areaFirstColumn;
        public int areaLastColumn;

        [Obsolete("Map paths are no longer saved!")]
        public List<Grid.Coordinate[]> paths = new List<Grid.Coordinate[]>();

        public MapLevelProgress()
        {
            selectedLevelPawnIndex = -1;
            isSelectedLevelFinished = false;
        }

        public MapLevelProgress(string levelName, int row, int column)
        {
            this.levelPawns = new Pawn[] { new Pawn(levelName, row, column) };
            this.selectedLevelPawnIndex = -1;
            this.isSelectedLevelFinished = false;
        }

        /// <summary>
        /// Convenience getter for the selected game level, if any
        /// </summary>
        public GameLevel SelectedLevel
        {
            get
            {
                var pawn = SelectedLevelPawn;
                return pawn != null
                    ? GameLevels.Instance.GetLevel(pawn.Value.id, true)
                    : null;
            }
        }

        /// <summary>
        /// Convenience getter for the selected <see cref="MapLevelProgress.Pawn"/>
        /// </summary>
        public Pawn? SelectedLevelPawn
        {
            get
            {
                return levelPawns != null && selectedLevelPawnIndex >= 0 && selectedLevelPawnIndex < levelPawns.Length
                    ? (Pawn?)levelPawns[selectedLevelPawnIndex]
                    : null;
            }
        }

        public bool IsFinished
        {
            get { return isSelectedLevelFinished; }
            set { isSelectedLevelFinished = value; }
        }

        #region ICustomSerializable
        /// <summary>
        /// Layout is index, first column, last column, the finished flag and the selected pawn
        /// index, then level pawns and decorator pawns, each as a count followed by name, row and
        /// column per pawn. Integers are stored as Int16, so values outside -32768 to 32767 wrap.
        /// </summary>
        public byte[] Serialize()
        {
            // pretty simple TLV style
            using (var idata = new MemoryStream())
            using (var bin = new BinaryWriter(idata))
            {
                bin.Write((Int16)index);
                bin.Write((Int16)areaFirstColumn);
                bin.Write((Int16)areaLastColumn);
                bin.Write(isSelectedLevelFinished);
                bin.Write((Int16)selectedLevelPawnIndex);

                // Both arrays must be set, since a null array throws when its count is read.
                Pawn[][] pawnArrays = { levelPawns, decoratorPawns };
                foreach (Pawn[] pawns in pawnArrays)
                {
                    bin.Write((Int16)pawns.Count());
                    foreach (Pawn pawn in pawns)
                    {
                        if (pawn.id.Contains(MODULE_TYPE_SEPARATOR))
                            throw new ArgumentException("Pawn name must not contain " + MODULE_TYPE_SEPARATOR + " characters!");

                        // A non-generic module is appended to the name, so for example id "a" with
                        // module 3 is saved as "a|3". Generic pawns save the bare id.
                        var name = pawn.module != DEFAULT_MODULE_TYPE // don't save module types unless needed
                            ? pawn.id + MODULE_TYPE_SEPARATOR + ((int)pawn.module).ToString()
                            : pawn.id;

                        bin.Write(name);
                        bin.Write((Int16)pawn.row);
                        bin.Write((Int16)pawn.column);
                    }
                }

                bin.Flush();
                return idata.ToArray();
            }
        }

        /// <summary>
        /// Must read fields in exactly the order Serialize writes them. Each row is read before its
        /// column, matching the Pawn(name, row, column) constructor.
        /// </summary>
        public void Deserialize(byte[] data)
        {
            using (var ms = new MemoryStream(data, 0, data.Length))
            using (var bwr = new BinaryReader(ms))
            {
                index = bwr.ReadInt16();
                areaFirstColumn = bwr.ReadInt16();
                areaLastColumn = bwr.ReadInt16();
                isSelectedLevelFinished = bwr.ReadBoolean();
                selectedLevelPawnIndex = bwr.ReadInt16();

                for (var i = 0; i < 2; i++) // two pawn arrays exist
                {
                    var count = bwr.ReadInt16();
                    var array = new Pawn[count];
                    for (var j = 0; j < count; j++)
                    {
                        var name = bwr.ReadString();
                        var y = bwr.ReadInt16();
                        var x = bwr.ReadInt16();
                        var pawn = new Pawn(name, y, x);

                        // Splits "id|module" back apart. A module number that cannot be parsed
                        // throws FormatException.
                        if (pawn.id.Contains(MODULE_TYPE_SEPARATOR))
                        {
                            var split = pawn.id.Split(MODULE_TYPE_SEPARATOR);
                            pawn.id = split[0];
                            pawn.module = (ingame.IngameModule)int.Parse(split[1]);
                        }

                        array[j] = pawn;
                    }

                    if (i == 0)
                        this.levelPawns = array;
                    else if (i == 1)
                        this.decoratorPawns = array;
                }
            }
        }

        public CustomSerializationType GetCustomSerializationType()
        {
            return CustomSerializationType.MAP_LEVEL_HISTORY;
        }
        #endregion ICustomSerializable
    }
}
