/*
 * An empty marker component that SheepQuestLock finds in order to locate the sheep.
 */
using UnityEngine;

public class SheepQuestIntro : MonoBehaviour
{

}
