/*
 * Looks up a cooking tool by id, returning the first case-insensitive match in list order, or
 * logging an error and returning null when no tool matches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.cookinggame
{
    /// <summary>
    /// Data object for cooking toolset.
    /// </summary>
    [CreateAssetMenu(menuName = "CookingGame/Toolset")]
    public class CookingTools : ScriptableObject
    {
        public List<CookingTool> tools;

        public CookingTool Get(string id)
        {
            foreach (CookingTool tool in tools)
            {
                if (tool.id.EqualsIgnoreCase(id))
                    return tool;
            }

            Debug.LogError($"Unknown tool '{id}'!");
            return null;
        }
    }
}
