/*
 * Forwards Unity's application pause, focus and quit messages, which Unity delivers only to
 * components, to C# events so that a plain class can subscribe to them.
 */
using UnityEngine;

public class PlayerDataSaverEvents : UnityEngine.MonoBehaviour
{
  public delegate void OnApplicationPauseHandler(bool pauseStatus);
  public event OnApplicationPauseHandler OnApplicationPauseListener;
  /// <summary>
  /// Focus reuses the pause delegate type; here the bool is true when the application gains focus.
  /// </summary>
  public event OnApplicationPauseHandler OnApplicationFocusListener;
  public delegate void OnApplicationQuitHandler();
  public event OnApplicationQuitHandler OnApplicationQuitListener;
  protected virtual void OnApplicationPause(bool pauseStatus)
  {
    if (this.OnApplicationPauseListener != null)
    {
      this.OnApplicationPauseListener(pauseStatus);
    }
  }
  protected virtual void OnApplicationFocus(bool focusStatus)
  {
    if (this.OnApplicationFocusListener != null)
    {
      this.OnApplicationFocusListener(focusStatus);
    }
  }
  protected virtual void OnApplicationQuit()
  {
    if (this.OnApplicationQuitListener != null)
    {
      this.OnApplicationQuitListener();
    }
  }
}
