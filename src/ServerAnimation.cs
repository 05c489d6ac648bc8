/*
 * Swaps an image's sprite to match one of four sync states. The setter returns early when the
 * value is unchanged. Because the serialized backing field starts as Local, assigning Local first
 * leaves whatever sprite the image already had.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerAnimation : MonoBehaviour
{
	#region [Editor Properties]
#pragma warning disable 1591, 649

	public enum AnimStatus
	{
		Uploading,
		Downloading,
		Synchronizing,
		Local
	};

	public Sprite UploadingIcon, DownloadingIcon, SynchronizingIcon, LocalIcon;
	public Image icon;

#pragma warning restore 1591, 649
	#endregion

	//--------------------------------------------------------------------

	/// <summary>
	/// The current status, shown by the icon.
	/// </summary>
	public AnimStatus Status
	{
		get
		{
			return _status;
		}
		set
		{
			// Skipping equal values avoids reassigning the sprite on repeated sets.
			if (_status == value)
				return;

			_status = value;

			switch (_status)
			{
				case AnimStatus.Downloading:
					this.icon.sprite = this.DownloadingIcon;
					break;
				case AnimStatus.Uploading:
					this.icon.sprite = this.UploadingIcon;
					break;
				case AnimStatus.Synchronizing:
					this.icon.sprite = this.SynchronizingIcon;
					break;
				case AnimStatus.Local:
					this.icon.sprite = this.LocalIcon;
					break;
				default:
					break;
			}
		}
	}
	[SerializeField]
	[Candlelight.PropertyBackingFieldAttribute("Status")]
	private AnimStatus _status = AnimStatus.Local;
}
