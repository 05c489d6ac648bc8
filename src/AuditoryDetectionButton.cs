/*
 * Empty MonoBehaviour component whose explicit parameterless constructor does nothing.
 */
using UnityEngine;

public class AuditoryDetectionButton : MonoBehaviour
{
    public AuditoryDetectionButton()
    {

    }


}
