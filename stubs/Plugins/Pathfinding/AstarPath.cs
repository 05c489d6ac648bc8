// Stand-in for the A* Pathfinding Project plug-in: not its code.
using Pathfinding;
using UnityEngine;

/// <summary>
/// The scene's pathfinder. active is the one in the scene, made on first use when there is none.
/// Searches finish at once, so WaitForPath returns at once.
/// </summary>
public class AstarPath : MonoBehaviour
{
    static AstarPath _active;

    public AstarData astarData;

    public static AstarPath active
    {
        get
        {
            if (_active == null)
            {
                _active = FindObjectOfType<AstarPath>();
                if (_active == null)
                    _active = new GameObject("AstarPath").AddComponent<AstarPath>();
            }
            return _active;
        }
    }

    void Awake()
    {
        if (astarData == null)
            astarData = new AstarData();
        astarData.gridGraph.active = this;
        if (_active == null)
            _active = this;
    }

    void OnDestroy()
    {
        if (ReferenceEquals(_active, this))
            _active = null;
    }

    public void Scan()
    {
    }

    public static void WaitForPath(Path p)
    {
    }
}
