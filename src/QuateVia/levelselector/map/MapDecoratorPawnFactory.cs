using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using QuateVia.game;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Produces the decorator pawn instances for the map screen.
    /// </summary>
    public class MapDecoratorPawnFactory : MapPawnFactory
    {
        [SerializeField] public UnityEngine.Object[] decoratorObjects;
        [SerializeField] public string[] decoratorResourcePaths;
        /// <summary>
        /// Cache built on first access and never rebuilt. Later changes to decoratorResourcePaths
        /// are not seen.
        /// </summary>
        [NonSerialized] private List<UnityEngine.Object> _resourcePathObjects;
        /// <summary>
        /// Cache built on first access and never rebuilt. Later changes to decoratorObjects or the
        /// resource paths are not seen.
        /// </summary>
        [NonSerialized] private List<UnityEngine.Object> _allDecoratorObjects;

        MapDecoratorPawnFactory()
        {
            _resourcePathObjects = null;
            _allDecoratorObjects = null;
        }

        List<UnityEngine.Object> ResourcePathObjects
        {
            get
            {
                if (_resourcePathObjects == null)
                {
                    _resourcePathObjects = new List<UnityEngine.Object>();
                    if (decoratorResourcePaths != null)
                    {
                        foreach (string respath in decoratorResourcePaths)
                        {
                            // Only GameObject assets are loaded from these folders, so sprite
                            // decorators can come only from decoratorObjects.
                            var resources = Resources.LoadAll(respath, typeof(GameObject));
                            if (resources != null && resources.Length > 0)
                            {
                                _resourcePathObjects.AddRange(resources);
                            }
                        }
                    }
                }
                return _resourcePathObjects;
            }
        }

        public List<UnityEngine.Object> AllDecoratorObjects
        {
            get
            {
                if (_allDecoratorObjects == null)
                {
                    // Configured objects come first, then folder objects. The lookup by name
                    // therefore picks the configured object when two share a name.
                    _allDecoratorObjects = new List<UnityEngine.Object>(decoratorObjects.Length + ResourcePathObjects.Count);
                    _allDecoratorObjects.AddRange(decoratorObjects);
                    _allDecoratorObjects.AddRange(ResourcePathObjects);
                }
                return _allDecoratorObjects;
            }
        }

        public override List<MapPawn> CreatePawns(MapLevelProgress level, Grid grid, GameEventListener<MouseClickedEvent> clickHandler)
        {
            // Check if we have sprites
            if (AllDecoratorObjects.Count == 0)
            {
                Debug.LogError("No decorator objects set for the map screen.");
                // Returns null rather than an empty list when there is nothing to place.
                return null;
            }

            // Create the decorator pawns in their positions
            var pawns = new List<MapPawn>(level.decoratorPawns.Length);
            foreach (MapLevelProgress.Pawn obj in level.decoratorPawns)
            {
                // One pawn is created per level entry. An empty id asks for a random decorator.
                var pawn = CreatePawn(obj.id, grid, new Grid.Coordinate(obj.row, obj.column), clickHandler);
                pawns.Add(pawn);
            }
            return pawns;
        }

        /// <summary>
        /// Creates a decorator pawn from the factory's internal id.
        /// </summary>
        /// Returns null if id is not a string.
        public override MapPawn CreatePawn<T>(T id)
        {
            if (id.GetType() == typeof(string))
            {
                return CreateDecoratorPawn(id as string);
            }
            return null;
        }

        /// <summary>
        /// Returns the internal pawn ID's used by the factory.
        /// </summary>
        /// 
        /// <returns>
        /// The pawn Ids.
        /// </returns>
        public override List<string> GetIds()
        {
            if (AllDecoratorObjects == null)
            {
                return null;
            }
            return AllDecoratorObjects.Select(x => x.name).ToList();
        }


        

        /// <summary>
        /// Creates a decorator from given id string (which is the name of the sprite).
        /// </summary>
        /// <param name="id">string id</param>
        MapPawn CreateDecoratorPawn(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            UnityEngine.Object obj = null;

            if (AllDecoratorObjects.Count > 0)
            {
                if (id == string.Empty)
                { // Pick random
                    obj = AllDecoratorObjects[RandRange.RandInt(0, AllDecoratorObjects.Count)];
                }
                else
                {   // Get by name
                    // An unknown name leaves obj null, so the method returns null instead of
                    // throwing.
                    obj = AllDecoratorObjects.FirstOrDefault(x => x.name == id);
                }
            }

            if (obj == null)
            {
                return null;
            }

            MapPawn decoratorPawn = null;
            if (obj is Sprite)
            {
                var sprite = obj as Sprite;

                decoratorPawn = CreateDecoratorSpritePawn(sprite);
            }
            else if (obj is GameObject)
            {
                var pfbObj = obj as GameObject;

                decoratorPawn = Create3DPawn(pfbObj);
            }

            if (decoratorPawn != null)
            {
                decoratorPawn.name = id;
            }
            else
            {
                // Reached when the object is neither a Sprite nor a GameObject, or when pawnPrefab
                // lacks the component that kind needs.
                throw new System.Exception("Unable to create decorator pawn from object: " + obj);
            }
                
            return decoratorPawn;
        }

        Map3DPawn Create3DPawn(GameObject prefabObject)
        {
            // Sprite and model pawns share pawnPrefab. For models, it needs a Map3DPawn component,
            // otherwise this returns null.
            var pawnObject = (MonoBehaviour)Instantiate(pawnPrefab);
            var pawn = pawnObject.GetComponent<Map3DPawn>();
            if (pawn != null)
            {                
                pawn.Content = Instantiate(prefabObject);

                // Disable the face camera component if was set on the map pawn
                // The content (pfb) may not have the same face camera component
                // and therefore call for a different instance setting.
                var fc = pawn.GetComponent<FaceCamera>();
                if (fc != null)
                {
                    fc.enabled = false;
                }
            }
            return pawn;
        }

        /// <summary>
        /// Creates a decorator pawn from the given image.
        /// </summary>
        /// <param name="picture">picture of the decorator</param>
        /// <returns>decorator pawn</returns>
        MapSpritePawn CreateDecoratorSpritePawn(Sprite picture)
        {
            var pawnObject = (MonoBehaviour)Instantiate(pawnPrefab);
            // For sprites, pawnPrefab needs a MapSpritePawn component, otherwise this returns
            // null.
            var pawn = pawnObject.GetComponent<MapSpritePawn>();
            if (pawn != null)
            {
                pawn.Picture = picture;
            }
            return pawn;
        }
    }
}
