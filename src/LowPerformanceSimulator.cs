/*
 * Declares a component with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using QuateVia.sound;

public class LowPerformanceSimulator : MonoBehaviour
{

}
