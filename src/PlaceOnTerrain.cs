/*
 * Places an object on the ground below it by raycasting down onto a layer mask, and can optionally
 * tilt it to the local slope. Update re-places the object only when its transform has changed, and
 * only if one of three cases holds: the runtime flag is set, the game is not playing (edit mode),
 * or alignment is wanted but has not happened yet. The static GetTerrainPlacement averages nine
 * downward hits into a surface normal and takes the position from the middle hit.
 */
using UnityEngine;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public class PlaceOnTerrain : MonoBehaviour
{
    private Transform trans;
    
    public LayerMask terrainLayer;

    public Vector3 offset = new Vector3(0, 0.1f, 0);

    public float normalSampleArea = 0.5f;

    /// <summary>
    /// Rays start 30 units above the object and reach 100 units down, so ground up to 70 units
    /// below the object can be found.
    /// </summary>
    private Vector3 rayStart = new Vector3(0, 30, 0);

    public bool runtime;

    [Header("Align to terrain")]
    public bool Align;

    [Range(0f, 1f)]
    [Tooltip("If 1.0, the thing to align will be forced upright regardless of terrain normal. If 0.0, terrain normal is used as is. Otherwise blend between the two.")]
    [SerializeField]
    private float forceUpright;

    private bool aligned;

    /// <summary>
    /// Scratch buffer shared by every instance for the 3x3 normal samples; it is overwritten on
    /// each call.
    /// </summary>
    private static Vector3[] normals = new Vector3[9];

    // Use this for initialization
    void Start()
    {
        trans = transform;
        aligned = false;
    }

    // Update is called once per frame
    void Update()
    {
        // align every frame runtime
        if (runtime || !Application.isPlaying || ((!aligned) && (Align)))
        {
            // Clearing hasChanged before moving the object means only later transform edits
            // trigger another placement.
            if (trans.hasChanged)
            {
                trans.hasChanged = false;

                Vector3 terrainPos = trans.position;
                Vector3 normal;
                int hitLayer;

                if (GetTerrainPlacement(trans.position + rayStart, out terrainPos, out normal, out hitLayer, terrainLayer, normalSampleArea))
                {
                    transform.position = terrainPos + offset;
                    // Alignment only happens in play mode, so edit-mode placement changes the
                    // position but never the rotation.
                    if (Align && Application.isPlaying)
                    {
                        // force to be upright?
                        if (forceUpright > 0f)
                        {
                            // Blends the normal toward world up. With forceUpright 0.5, a
                            // 45-degree slope normal ends up halfway between the slope normal and
                            // straight up.
                            normal = (Vector3.up * forceUpright + normal * (1f - forceUpright)).normalized;
                        }
                        aligned = true;
                        transform.up = normal;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Casts a 3x3 grid of rays spaced dim apart on X and Z. For example, dim 0.5 gives offsets of
    /// -0.5, 0 and 0.5. If any ray misses, it returns false with an up normal.
    /// </summary>
    public static bool GetTerrainPlacement(Vector3 startPos, out Vector3 terrainPos, out Vector3 normal, out int hitLayer, int terrainLayer, float dim = 0.2f)
    {
        terrainPos = startPos;
        hitLayer = 0;

        RaycastHit hit;

        // get a good normal
        for (int j = 0; j < 3; j++)
        {
            for (int i = 0; i < 3; i++)
            {
                Vector3 p = startPos + new Vector3((i - 1) * dim, 0, (j - 1) * dim);
                if (Physics.Raycast(p, Vector3.down, out hit, 100f, terrainLayer))
                {
                    normals[j * 3 + i] = hit.normal;
                    // Only the centre ray sets the hit point and layer. The side rays only add to
                    // the normal.
                    if (i == 1 && j == 1)
                    {
                        terrainPos = hit.point;
                        hitLayer = hit.collider.gameObject.layer;
                    }
                }
                else
                {
                    normal = Vector3.up;
                    return false;
                }
            }
        }

        // The nine unit normals are summed and then normalized, which gives their average
        // direction.
        normal = Vector3.zero;
        foreach (Vector3 n in normals)
        {
            normal += n;
        }

        normal.Normalize();

        return true;
    }
}
