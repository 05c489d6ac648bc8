/*
 * Unity component with a serialized text asset and a coroutine taking a bool-delegate listener.
 */
using System.Collections;

public class OBBDownloader : UnityEngine.MonoBehaviour {
  [UnityEngine.SerializeField] UnityEngine.TextAsset keyFile;

  public OBBDownloader() { }

  public IEnumerator DownloadOBBRoutine(QuateVia.BoolDelegate listener) {
    yield break;
  }
}
