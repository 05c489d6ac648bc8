/*
 * Empty abstract component type with no members of its own.
 */
using UnityEngine;

public abstract class ItemHighlighter : MonoBehaviour {

}
