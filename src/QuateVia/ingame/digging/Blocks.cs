/*
 * Keeps a window of block groups in a BlockGrid filled around Center, spawning blocks from object
 * pools and recycling them once they drift far away. Awake registers a pool and the bounds size of
 * each block prefab. Start applies the selected theme's colors and ground prefab, then fills the
 * first window. Each change to Center runs UpdateBlocks, which fills the small window and tears
 * down groups outside the larger max window. Every Create method goes through CreateBlock, which
 * scales the spawned block to the grid's cell width.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace QuateVia.ingame.digging
{
    /// <summary>
    /// This class takes care of managing the blocks that are displayed in the background. Use
    /// <see cref="Center"/> to set which block should be centered in the view.
    /// </summary>
    public class Blocks : MonoBehaviour
    {
        [SerializeField]
        private BlockGrid grid;
        /// <summary>
        /// This field isn't serialized. ApplyTheme fills it from the theme, so ground blocks can
        /// only be created after Start.
        /// </summary>
        private Block groundPrefab;
        [SerializeField]
        private BackgroundBlock backgroundBlockPrefab;
        [SerializeField]
        private ForegroundBlock foregroundBlockPrefab;
        [SerializeField]
        private RockBlock rockBlockPrefab;
        [SerializeField]
        private ItemBlock itemBlockPrefab;
        private int _selectedThemeIndex;
        [SerializeField]
        private Theme[] themes;
        [SerializeField]
        private Sprite[] blockSprites;
        
        static Blocks()
        {
            // This is a global setting: once Blocks is first touched, failed
            // UnityEngine.Assertions checks throw instead of only logging.
            Assert.raiseExceptions = true;
        }

        private BlockGrid.Coordinate _center = BlockGrid.Coordinate.zero;

        /// <summary>
        /// The min counts size the window UpdateBlocks keeps filled around Center. The max counts
        /// size the larger window outside which groups are torn down, so groups between the two
        /// survive. With the defaults, rows are kept only within 10, while columns linger out to a
        /// 20-wide band.
        /// </summary>
        [SerializeField]
        private int minVerticalBlockCount = 10;
        [SerializeField]
        private int minHorizontalBlockCount = 10;
        [SerializeField]
        private int maxVerticalBlockCount = 10;

        [SerializeField]
        private int maxHorizontalBlockCount = 20;
        /// <summary>
        /// Holds the bounds size of each pooled prefab; InitializeObjectPool fills it and
        /// CreateBlock reads it for scaling.
        /// </summary>
        private Dictionary<Block, Vector3> blockPrefabSizes = new Dictionary<Block, Vector3>();
        /// <summary>
        /// This is the overall color of all dirt.
        /// </summary>
        public Color BlockColor
        {
            get; set;
        }
        /// <summary>
        /// All digged blocks are colored in this color
        /// </summary>
        public Color DiggedBlockColor
        {
            get; set;
        }
        /// <summary>
        /// This color is used to "color" each item block.
        /// </summary>
        public Color ItemBlockColor
        {
            get; set;
        }
        /// <summary>
        /// Block sprites that used to block blocks.
        /// </summary>
        public Sprite[] BlockSprites
        {
            get
            {
                return blockSprites;
            }
        }
        /// <summary>
        /// All themes
        /// </summary>
        public Theme[] Themes
        {
            get
            {
                return themes;
            }
        }

        /// <summary>
        /// The selected theme.
        /// </summary>
        public int SelectedThemeIndex
        {
            get
            {
                return _selectedThemeIndex;
            }
            set
            {
                // The value wraps into the theme array, e.g. 5 with 3 themes stores 2. Only Start
                // reads it to apply a theme.
                _selectedThemeIndex = value % themes.Length;
            }
        }

        /// <summary>
        /// The block that should be displayed in the middle of the view.
        /// </summary>
        public BlockGrid.Coordinate Center
        {
            get
            {
                return _center;
            }
            set
            {
                // Rebuilding only on a real change keeps repeated assignments of the same
                // coordinate from rescanning the grid.
                if (!_center.Equals(value))
                {
                    _center = value;
                    UpdateBlocks();
                }
            }
        }

        public BlockGrid Grid
        {
            get
            {
                return grid;
            }
        }

        internal DiggingGameAvatar Avatar
        {
            get;
            set;
        }

        private void Awake()
        {
            // The background pool is pre-sized for one full min window (10 x 10 = 100 with the
            // defaults), while each other prefab starts with one pooled instance.
            InitializeObjectPool(backgroundBlockPrefab, minHorizontalBlockCount * minVerticalBlockCount);
            InitializeObjectPool(foregroundBlockPrefab, 1);
            InitializeObjectPool(rockBlockPrefab, 1);
            InitializeObjectPool(itemBlockPrefab, 1);
        }

        /// <summary>
        /// Called before the first frame update
        /// </summary>
        private void Start()
        {
            // ApplyTheme calls Avatar.SetDirtColor, so Avatar must be assigned before Start.
            // ApplyTheme must also precede UpdateBlocks, because row 0 needs the theme's ground
            // prefab.
            ApplyTheme(themes[SelectedThemeIndex]);
            UpdateBlocks();
        }

        private void ApplyTheme(Theme theme)
        {
            // Theme colors are positional: index 0 is dirt, 1 is dug dirt and 2 is item blocks, so
            // each theme needs at least three.
            BlockColor = theme.colors[0];
            DiggedBlockColor = theme.colors[1];
            ItemBlockColor = theme.colors[2];
            Avatar.SetDirtColor(BlockColor);
            ResetBlocks();

            // This recycles the previous theme's ground instances before switching prefabs and is
            // skipped on the first call, when no ground prefab exists yet.
            if (this.groundPrefab != null)
            {
                ObjectPool.RecycleAll(this.groundPrefab);
            }

            Block groundPrefab = theme.groundPrefab.GetComponent<Block>();
            this.groundPrefab = groundPrefab;
            // The pool holds one ground block per column of the min window.
            InitializeObjectPool(this.groundPrefab, minHorizontalBlockCount);
        }

        public void ResetBlocks()
        {
            // Every Block child of every used group gets ResetBlock, while the groups themselves
            // stay in place.
            List<BlockGrid.Coordinate> diff = Grid.UsedCoordinates;
            foreach (BlockGrid.Coordinate coord in diff)
            {
                Transform blockGroup = Grid.GetBlockGroup(coord.row, coord.column);
                for (int i = 0; i < blockGroup.childCount; i++)
                {
                    Block block = blockGroup.GetChild(i).GetComponent<Block>();
                    if (block != null)
                    {
                        block.ResetBlock();
                    }
                }
            }
        }

        private void InitializeObjectPool<T>(T prefab, int poolSize = 0) where T : Block
        {
            ObjectPool.CreatePool(prefab, poolSize);
            // The prefab is measured once here, so CreateBlock can scale each spawned copy without
            // measuring it.
            blockPrefabSizes[prefab] = prefab.GetBounds().size;
        }

        private void UpdateBlocks()
        {
            List<BlockGrid.Coordinate> diff = Grid.UsedCoordinates;
            BlockGrid.Coordinate topLeft = TopLeft(Center, minVerticalBlockCount, minHorizontalBlockCount);
            BlockGrid.Coordinate bottomRight = BottomRight(Center, minVerticalBlockCount, minHorizontalBlockCount);

            // Every cell of the min window gets a group. A group counts as filled once it holds a
            // BackgroundBlock, so revisiting a cell spawns nothing, and row 0 also gets a ground
            // block on first fill.
            for (int row = topLeft.row; row <= bottomRight.row; row++)
            {
                bool isSky = row == 0; // also the ground should be created
                for (int column = topLeft.column; column <= bottomRight.column; column++)
                {
                    Transform blockGroup = Grid.AddOrGetBlockGroup(row, column);
                    bool blockGroupExists = GetBlock<BackgroundBlock>(blockGroup) != null;
                    if (!blockGroupExists)
                    {
                        CreateBackgroundBlock(blockGroup);
                        if (isSky)
                        {
                            CreateGroundBlock(blockGroup);
                        }
                    }
                    // Whatever stays in diff after this loop lies outside the min window.
                    diff.Remove(new BlockGrid.Coordinate(row, column));
                }
            }

            if (diff.Count > 0)
            {
                BlockGrid.Coordinate maxTopLeft = TopLeft(Center, maxVerticalBlockCount, maxHorizontalBlockCount);
                BlockGrid.Coordinate maxBottomRight = BottomRight(Center, maxVerticalBlockCount, maxHorizontalBlockCount);
                foreach (BlockGrid.Coordinate coordinate in diff)
                {
                    // Only groups outside the max window are torn down. Those between the min and
                    // max windows are kept, so moving Center back and forth doesn't respawn them.
                    if (coordinate.row < maxTopLeft.row || coordinate.row > maxBottomRight.row ||
                        coordinate.column < maxTopLeft.column || coordinate.column > maxBottomRight.column)
                    {
                        Transform root = Grid.GetBlockGroup(coordinate.row, coordinate.column);
                        if (root == null)
                        {
                            Debug.LogError("Whaaat!!!");
                        }
                        // The loop counts down so the indices of children not yet visited stay
                        // valid even if recycling takes a child out of the group.
                        for (int childIndex = root.childCount - 1; childIndex >= 0; childIndex--)
                        {
                            Transform child = root.GetChild(childIndex);
                            child.Recycle();
                        }
                        // The group leaves the grid only after its blocks are back in their pools,
                        // and then its GameObject is destroyed.
                        Grid.RemoveBlockGroup(root);
                        Destroy(root.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first child carrying a T component, or null when the group is null or no
        /// child has one.
        /// </summary>
        public T GetBlock<T>(Transform blockGroup) where T : Block
        {
            T foundBlock = null;
            if (blockGroup != null)
            {
                for (int i = 0; i < blockGroup.childCount; i++)
                {
                    Transform child = blockGroup.GetChild(i);
                    foundBlock = child.gameObject.GetComponent<T>();
                    if (foundBlock != null)
                    {
                        break;
                    }
                }
            }
            return foundBlock;
        }

        public T GetBlock<T>(int row, int column) where T : Block
        {
            return this.GetBlock<T>(Grid.GetBlockGroup(row, column));
        }

        private T CreateBlock<T>(Transform blockGroup, T blockPrefab) where T : Block
        {
            T block = blockPrefab.Spawn<T>(blockGroup);
            block.name = blockPrefab.name + " (clone)";
            block.Ground = this;
            // Ground is set first because Coordinate looks the parent group up through
            // Ground.Grid. A block at row 3, column -2 ends up named like "X (clone) (r: 3, c:
            // -2)".
            BlockGrid.Coordinate c = block.Coordinate;
            block.name = string.Format("{2} (r: {0}, c: {1})", c.row, c.column, block.name);
            Vector3 prefabSize = Vector3.one;
            if (!blockPrefabSizes.TryGetValue(blockPrefab, out prefabSize))
            {
                throw new System.InvalidOperationException($"Unable to find prefab size for {blockPrefab}");
            }
            // The scale is uniform and taken from the width ratio, e.g. a cell width of 1 and a
            // prefab width of 2 give 0.5. The throw above fires if the prefab never went through
            // InitializeObjectPool.
            float scaleFactor = Grid.BlockSize.x / prefabSize.x;
            block.transform.localScale = Vector3.one * scaleFactor;
            block.transform.localPosition = Vector3.zero;
            // The reset comes after scale and position are set, so a reused pooled block starts
            // from its default state.
            block.ResetBlock();
            return block;
        }

        public ForegroundBlock CreateForegroundBlock(Transform blockGroup)
        {
            ForegroundBlock newBlock = this.CreateBlock(blockGroup, foregroundBlockPrefab);
            // Vector3.back moves the block one unit toward negative z, in front of the background
            // block at z 0 for a camera looking along +z.
            newBlock.transform.localPosition += Vector3.back;
            newBlock.name = "Foreground " + newBlock.name;
            return newBlock;
        }

        public BackgroundBlock CreateBackgroundBlock(Transform blockGroup)
        {
            BackgroundBlock newBlock = this.CreateBlock(blockGroup, backgroundBlockPrefab);
            newBlock.name = "Background " + newBlock.name;
            return newBlock;
        }

        public Block CreateGroundBlock(Transform blockGroup)
        {
            Block newBlock = this.CreateBlock(blockGroup, groundPrefab);
            // The ground block is raised half a cell so its center sits on the group's top edge,
            // and it is one unit forward in z like the other overlays.
            newBlock.transform.localPosition = new Vector3(0f, grid.BlockSize.y * 0.5f, -1f);
            return newBlock;
        }

        public RockBlock CreateRock(Transform blockGroup)
        {
            RockBlock newBlock = this.CreateBlock(blockGroup, rockBlockPrefab);
            newBlock.transform.localPosition += Vector3.back;
            return newBlock;
        }

        public ItemBlock CreateItemBlock(Transform blockGroup)
        {
            ItemBlock newBlock = this.CreateBlock(blockGroup, itemBlockPrefab);
            newBlock.transform.localPosition += Vector3.back;
            return newBlock;
        }

        static private BlockGrid.Coordinate TopLeft(BlockGrid.Coordinate center, int rowCount, int columnCount)
        {
            // Rows are clamped at 0 while columns are not, so columns may go negative.
            int topLeftRow = Mathf.Max(0, center.row - rowCount / 2);
            int topLeftColumn = center.column - columnCount / 2;
            return new BlockGrid.Coordinate(topLeftRow, topLeftColumn);
        }

        static private BlockGrid.Coordinate BottomRight(BlockGrid.Coordinate center, int rowCount, int columnCount)
        {
            int upperRowsCount = Mathf.Min(0, center.row - rowCount / 2);
            // The expression (rowCount + 1 & 1) parses as ((rowCount + 1) & 1), giving 1 for even
            // counts and 0 for odd ones, so the window spans exactly rowCount rows. upperRowsCount
            // holds the overflow that TopLeft clamped away, and subtracting it pushes the bottom
            // down. E.g. center (5,3) at 10x10 gives rows 0..9 and columns -2..7, while center row
            // 2 gives bottom 2+5-1+3 = 9, still 10 rows.
            int bottomRightRow = center.row + rowCount / 2 - (rowCount + 1 & 1) - upperRowsCount;
            int bottomRightColumn = center.column + columnCount / 2 - (columnCount + 1 & 1);
            return new BlockGrid.Coordinate(bottomRightRow, bottomRightColumn);
        }

        /// <summary>
        /// Color theme, i.e., which color should dirt and items use.
        /// </summary>
        [System.Serializable]
        public class Theme
        {
            /// <summary>
            /// This prefab must carry a Block component, because ApplyTheme reads it through
            /// GetComponent.
            /// </summary>
            public GameObject groundPrefab;
            public Color[] colors;
        }
    }
}
