using UnityEngine;

namespace QuateVia.avatar {
	/// <summary>
	/// The materials and other assets required by the new avatar model.
	/// </summary>
	[CreateAssetMenu(menuName = "Avatar/New avatar resources")]
	public class NewAvatarResources : BaseAvatarResources
	{
		[Header("New avatar")]
		public Material skinMaterial;
		public Material eyeMaterial;
		public Material mouthMaterial;
		public Material browMaterial;
		public Mesh headColliderMesh;



		/// <summary>
		/// Instantiates a new skin material and assigns it to all relevant renderers of the avatar model.
		/// </summary>
		/// <param name="avatarModel">Avatar model.</param>
		/// <param name="skinMat">The new skin material.</param>
		public void ApplyMaterials(GameObject avatarModel, out Material skinMat)
		{
            // Apply materials
            skinMat = Instantiate<Material>(skinMaterial);

            // Requires a NewAvatarCustomization somewhere under avatarModel; without one the loops
            // below throw.
            NewAvatarCustomization customization = avatarModel.GetComponentInChildren<NewAvatarCustomization>();
            Renderer rend = null;
            foreach ( GameObject head in customization.heads )
            {
                rend = head.GetComponent<Renderer>();

                // Each head renderer needs at least two material slots: slot 0 takes the skin copy
                // and slot 1 the mouth; other slots keep their materials.
                Material[] mats = rend.sharedMaterials;
                mats[0] = skinMat;
                mats[1] = mouthMaterial;
                // The edited array must be assigned back, since sharedMaterials returns a copy.
                rend.sharedMaterials = mats;
            }

            foreach ( GameObject eye in customization.eyes )
            {
                rend = eye.GetComponent<Renderer>();
                rend.sharedMaterial = eyeMaterial;
            }

            foreach ( GameObject ear in customization.ears )
            {
                rend = ear.GetComponent<Renderer>();
                // Ears and body share the same skinMat instance as the heads, so one change to
                // skinMat recolours all of them together.
                rend.sharedMaterial = skinMat;
            }

            foreach ( GameObject brow in customization.brows )
            {
                rend = brow.GetComponent<Renderer>();
                rend.sharedMaterial = browMaterial;
            }

            rend = customization.body.GetComponent<Renderer>();
            rend.sharedMaterial = skinMat;
        }
    }
}
