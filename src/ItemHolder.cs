/*
 * Component that stores one trial item on a game object.
 */
using QuateVia.adaptation;
using UnityEngine;

public class ItemHolder : MonoBehaviour 
{
    public TrialItem item;
}
