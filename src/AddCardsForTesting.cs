/*
 * An empty MonoBehaviour that adds no fields, state or behaviour.
 */
using UnityEngine;

public class AddCardsForTesting : MonoBehaviour {
}
