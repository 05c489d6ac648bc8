/*
 * Context-menu action that collects every active TMP_Text in loaded scenes, passes them to
 * ItemTextResizer.NormalizeTextSizeTMP with true, then logs the object count.
 */
using UnityEngine;
using QuateVia.ingame;
using TMPro;

public class TMPResize : MonoBehaviour
{

    [ContextMenu("Resize items")]
    public void Resize(){

        var all = FindObjectsOfType<TMP_Text>();

        Debug.Log(all.Length + " objects");

        // Wall-clock timing around the call only; the log reports it in milliseconds to two
        // decimals.
        System.DateTime lsStart = System.DateTime.Now;
        ItemTextResizer.NormalizeTextSizeTMP(all, true);
        System.DateTime lsEnd = System.DateTime.Now;
        System.TimeSpan lsTime = lsEnd - lsStart;

        Debug.Log(string.Format("Resize took {0:0.00} ms", lsTime.TotalMilliseconds));
        
    }

   
}
