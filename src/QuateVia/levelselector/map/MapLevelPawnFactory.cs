/*
 * Creates level pawns for the map, either by rebuilding a batch's pawns from saved progress or
 * from a level name or level object. Found levels are deep-copied before settings are applied to
 * them. Ids not found as levels go to the base factory's id-based creation. Each level pawn shows
 * the level's first picture, and a second picture, if present, is layered over it as a child
 * object.
 */
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map
{
	public class MapLevelPawnFactory : MapPawnFactory
	{
        [SerializeField]
        private Sprite defaultLevelIcon;

        public override List<MapPawn> CreatePawns(MapLevelProgress level, Grid grid, GameEventListener<MouseClickedEvent> clickHandler)
        {
            MapLevelProgress.Pawn[] pawns;
            // A finished batch with a valid selected pawn is rebuilt with only that pawn;
            // otherwise all saved level pawns are recreated.
            if (level.IsFinished && level.SelectedLevelPawn != null)
                pawns = new MapLevelProgress.Pawn[] { level.SelectedLevelPawn.Value };
            else
                pawns = level.levelPawns;

            List<MapPawn> createdPawns = new List<MapPawn>();
            foreach (MapLevelProgress.Pawn progress in pawns)
            {
                MapPawn pawn = null;
                
                GameLevel gameLevel = GameLevels.Instance.GetLevel(progress.id, false);
                if(gameLevel != null)
                {
                    gameLevel = gameLevel.DeepCopy();
                    // Only Generic levels take the module saved with the pawn as their base
                    // settings, with the level's own overrides applied on top.
                    if (gameLevel.settings.moduleSettings.gameModule == IngameModule.Generic)
                    {
                        gameLevel.settings.SetBaseSettings(progress.module);
                        gameLevel.settings.ApplyOverrideSettings(gameLevel.overrideSettingsRawData);
                    }

                    pawn = CreatePawn(gameLevel, grid, new Grid.Coordinate(progress.row, progress.column), clickHandler);
                }
                else
				{
                    pawn = CreatePawn(progress.id, grid, new Grid.Coordinate(progress.row, progress.column), clickHandler);  
                }
                
                if (pawn != null)
                {
                    // deactivate pawns after selected level if the selected level is finished
                    if(level.IsFinished)
                    {
                        pawn.gameObject.SetActive(false);
                        pawn.gameObject.SetClickable(false);
                    }

                    createdPawns.Add(pawn);
                }
            }
            return createdPawns;
        }

        /// <summary>
        /// Level pawns are made for the levels chosen to be played, never picked at random by id.
        /// </summary>
        public override List<string> GetIds()
        {
            return new List<string>();
        }

        /// <summary>
        /// Dispatches on the exact runtime type of id; any other type, including subclasses of
        /// GameLevel, gives null.
        /// </summary>
        public override MapPawn CreatePawn<T>(T id)
        {
            if (id.GetType() == typeof(string))
            {
                return CreateLevelPawn(id as string);
            }
            else if (id.GetType() == typeof(GameLevel))
            {
                return CreateLevelPawn(id as GameLevel);
            }
            return null;
        }

        private MapPawn CreateLevelPawn(GameLevel level)
        {
            // Without a picture the default icon is used; if that is also unset, no pawn is made
            // and null is returned.
            Sprite[] levelSprites = level.GetLevelPicture(null);
            if (levelSprites == null)
            {
                if (defaultLevelIcon == null)
                    return null;

                levelSprites = new Sprite[] { defaultLevelIcon };
            }

            MapLevelPawn pawn = Instantiate<MapPawn>(pawnPrefab) as MapLevelPawn;
            pawn.name = level.FullName;
            pawn.gameLevel = level;
            pawn.Picture = levelSprites[0];
            if (levelSprites.Length > 1)
            {
                // A second sprite becomes a child overlay on the Items sorting layer, moved
                // slightly toward negative z.
                GameObject icon = new GameObject("OverlayIcon");
                SpriteRenderer renderer = icon.AddComponent<SpriteRenderer>();
                renderer.sprite = levelSprites[1];
                renderer.sortingLayerName = "Items";
                icon.transform.SetParent(pawn.gameObject.transform, false);
                icon.transform.localPosition = new Vector3(0, 0, -0.45f);
            }

            return pawn;
        }

        private MapPawn CreateLevelPawn(string ekapeliLevelName)
        {
            var level = GameLevels.Instance.GetLevel(ekapeliLevelName, false);
            if (level != null)
                return CreateLevelPawn(level.DeepCopy());
            else
                return null;
        }

    }
}
