/*
 * Moves one tile up and down. Setting Usable picks a target height, and UpdateTile, which must be
 * called from elsewhere each frame, eases the tile toward that target once any start delay has run
 * out, hiding the mesh below a fixed depth.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Prime31.GoKitLite;
using QuateVia.ingame;
using QuateVia.sound;
using Random = UnityEngine.Random;

public class TempleTile : MonoBehaviour {

    internal const float HIDE_MESH_BELOW_Y = -4.1f;

    public Transform tileMesh;

    [SerializeField] private float movementSmoothing = 0.25f;
    [SerializeField] private float maxVelocity = 1F;

    [SerializeField] Mesh[] meshVariants;

    public TempleTrialObject Item { get; set; }
    /// <summary>
    /// Keeps the current x and z but uses the stored rest height, so this stays the rest position
    /// even while the tile is sunk.
    /// </summary>
    public Vector3 OriginalPos { get { return new Vector3(transform.position.x, TileHeight, transform.position.z); } }
    public float TileHeight { get; set; }

    float currentVelocity;
    float targetY;
    public float TargetY { get { return targetY; } internal set { targetY = value; } }
    public float AnimationDelay { get; set; }

    bool usable = true;
    public bool Usable
    {
        get { return usable; }
        set
        {
            usable = value;
            if (value)
            {
                targetY = TileHeight;
            }
            else
            {
                // The int overload of Random.Range excludes its maximum, so an unusable tile drops
                // 3 or 4 units.
                targetY = TileHeight - Random.Range(3, 5);
            }
        }
    }

    MeshRenderer meshRenderer;
	// Use this for initialization
	void Awake () {

        if (meshVariants != null && meshVariants.Length > 0)
        {
            GetComponentInChildren<MeshFilter>().sharedMesh = meshVariants[Random.Range(0, meshVariants.Length)];
        }


        meshRenderer = tileMesh.GetComponent<MeshRenderer>();
	}

    public void UpdateTile()
    {
        // Counts the delay down by frame time and skips motion until it is used up, so tiles can
        // start moving at staggered times.
        if(AnimationDelay > 0F)
        {
            AnimationDelay -= Time.deltaTime;
            return;
        }
        Vector3 p = transform.position;
        // currentVelocity must persist between frames for SmoothDamp to ease correctly, and
        // maxVelocity caps the speed.
        p.y = Mathf.SmoothDamp(p.y, targetY, ref currentVelocity, movementSmoothing, maxVelocity);

        transform.position = p;

        meshRenderer.enabled = p.y < HIDE_MESH_BELOW_Y ? false : true ;
    }

}
