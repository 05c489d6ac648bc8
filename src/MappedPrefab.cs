/*
 * Base component that only carries an integer prefab ID.
 */
using UnityEngine;

public abstract class MappedPrefab : MonoBehaviour
{
    public int prefabID;
}
