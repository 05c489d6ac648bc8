/*
 * At Awake, merges the meshes of this object and its active children into one new mesh on this
 * object's MeshFilter. It then deactivates the child objects that held the other meshes. The new
 * mesh is destroyed along with the component. With one MeshFilter or fewer, the component removes
 * itself.
 */
using UnityEngine;
using UnityEngine.Rendering;
using QuateVia;

[RequireComponent (typeof(MeshFilter))]
public class MeshCombiner : MonoBehaviour {

    private bool combined;
    private MeshFilter[] meshes;

    private MeshFilter meshFilter;

	void Awake()
	{
		this.meshes = GetComponentsInChildren<MeshFilter>();

        //don't need this if not multiple meshes
        if (this.meshes.Length <= 1)
        {
            Destroy(this);
            return;
        }

        var pos = this.transform.position;
        var localScale = this.transform.localScale;
        var rotation = this.transform.rotation;

        Transform parent = this.transform.parent;

        // The object is detached and reset to the origin with unit scale and no rotation. Each
        // child's localToWorldMatrix then equals its transform relative to this object, which is
        // the space the combined mesh needs.
        this.transform.parent = null;
        this.transform.position = Vector3.zero;
        this.transform.localScale = Vector3.one;
        this.transform.rotation = Quaternion.identity;

        this.meshFilter = GetComponent<MeshFilter>();
        CombineInstance[] combine = new CombineInstance[this.meshes.Length];

        for (var i = 0; i < combine.Length; i++)
        {
            combine[i].mesh = this.meshes[i].sharedMesh;
            combine[i].transform = this.meshes[i].transform.localToWorldMatrix;

            if (this.meshes[i] != this.meshFilter)
            {
                this.meshes[i].gameObject.SetActive(false);
            }
        }

        this.meshFilter.mesh = new Mesh();
        this.meshFilter.mesh.name = gameObject.name + " Combined";

        this.meshFilter.mesh.CombineMeshes(combine);
        this.transform.parent = parent;

        this.transform.position = pos;
        this.transform.localScale = localScale;
        this.transform.rotation = rotation;

        this.combined = true;
    }


    void OnDestroy() {

        if (this.combined && this.meshFilter.mesh != null)
        {
            Destroy(this.meshFilter.mesh);
            this.meshFilter.mesh = null;
        }
    }
}
