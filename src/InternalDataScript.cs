using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named values kept on a gameObject (GameObjectExtensions.GetInternalData/SetInternalData).
/// </summary>
public class InternalDataScript : MonoBehaviour
{
    private Dictionary<string, object> internalData = new Dictionary<string, object>();

    /// <summary>
    /// The value set under the name, or null when none was.
    /// </summary>
    public object GetInternalData(string name)
    {
        object data;
        this.internalData.TryGetValue(name, out data);
        return data;
    }

    public void SetInternalData(string name, object data)
    {
        this.internalData[name] = data;
    }
}
