/*
 * Declares a parameterless delegate type and a protected field holding it.
 */
using UnityEngine;

public class Cinematic : MonoBehaviour
{

    #region Listeners. These are called after the cinematic has ended.

    public delegate void CinematicEnded();

    protected CinematicEnded cinematicEndListener;
    #endregion
}
