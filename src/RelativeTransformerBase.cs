using UnityEngine;

[RequireComponent(typeof(BoundsReader))]
public abstract class RelativeTransformerBase : MonoBehaviour
{
	public delegate void ChangedHandler(RelativeTransformerBase sender);

	private BoundsReader m_ownBounds;
	private int m_frameId = 0;

	[SerializeField]
	private Transform m_parentTransform;

	[SerializeField]
	private BoundsReader m_parentBounds;

	[SerializeField]
	private RelativeTransformerBase m_parentUpdater;

	// NOTE: remember to set this to true in the property setter that is called
	//       from inspector, if you want to apply the values!
	protected bool changedViaProperty = false;

	public ChangedHandler ChangedListeners;

	public Transform RelativeTo
	{
		get {
			return m_parentTransform;
		}
		set {
			// An object cannot be relative to itself; that case falls back to no parent, which
			// means the camera view.
			if (value == transform) {
				value = null;
			}

			if (m_parentTransform != value)
			{
				m_parentTransform = value;
				if (value != null)
				{
					m_parentUpdater = value.GetComponent<RelativeTransformerBase>();
					m_parentBounds = value.GetComponent<BoundsReader>();
					if (m_parentBounds == null)
					{
						// A parent without a bounds reader gets one, so its bounds can always be
						// read.
						m_parentBounds = value.gameObject.AddComponent<BoundsReader>();
					}
				}
				else
				{
					m_parentBounds = null;
					m_parentUpdater = null;
				}
			}
		}
	}

	/// <summary>
	/// If rendering camera is not set manually, its fetched from
	/// this object's game object's rendering camera.
	/// </summary>
	/// <value>The rendering camera.</value>
	protected internal Camera RenderingCamera
	{
		get
		{
			return OwnBoundsReader.RenderingCamera;
		}
	}

	internal BoundsReader OwnBoundsReader
	{
		get {
			if (m_ownBounds == null)
			{
				m_ownBounds = GetComponent<BoundsReader>();
			}

			// Even if the component is once added it can be disabled - we need
			// to kind of always use the added component then
			if (m_ownBounds == null)
			{
				m_ownBounds = this.gameObject.AddComponent<BoundsReader>();
			}
			return m_ownBounds;
		}
	}

	public virtual Bounds OwnBounds
	{
		get
		{
			return OwnBoundsReader.ObjectBounds;
		}
	}

	public virtual Bounds ParentBounds
	{
		get
		{
			// default to screen
			if (m_parentBounds == null)
			{
				// With no parent, the camera view serves as the parent box.
				return OwnBoundsReader.CameraBounds;
			}
			return m_parentBounds.ObjectBounds;
		}
	}

	private void Start()
	{
		// Listeners are attached only in Start, so a parent set later is not subscribed to.
		OwnBoundsReader.ChangedListener += HandleBoundsChanged;
		if (m_parentBounds != null)
		{
			m_parentBounds.ChangedListener += HandleBoundsChanged;
		}
		RelativeTransformerUpdater.Instance.Register(this);
	}

	private void HandleBoundsChanged(BoundsReader sender)
	{
		if (ChangedListeners != null)
		{
			ChangedListeners(this);
		}
	}

	/// <summary>
	/// Invalidate and update this component along with its sibling.
	/// </summary>
	public void Invalidate()
	{
		BoundsReader bounds = GetComponent<BoundsReader>();
		if (bounds)
		{
			bounds.Invalidate();
		}
	}

	internal void OrderedBaseUpdate()
	{
		// The parent is updated first when it lags in frame id, so children lay out against fresh
		// parent bounds.
		if (m_parentUpdater != null && m_frameId > m_parentUpdater.m_frameId)
		{
			m_parentUpdater.OrderedBaseUpdate();
		}
		OrderedUpdate();
	}

	protected abstract void OrderedUpdate();

	protected void ApplyPropertyValue<T>(ref T property, T newValue)
	{
		T oldValue = property;
		property = newValue;

		// Only a value that actually differs marks a change; for reference types this uses the
		// type's own Equals.
		if (!oldValue.Equals(newValue))
		{
			changedViaProperty = true;
			OwnBoundsReader.Invalidate();
		}
	}
}
