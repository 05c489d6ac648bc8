using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Resolution independent scaling support for GUI.
	/// </summary>
	[RequireComponent(typeof(Canvas))]
	[ExecuteInEditMode]
	[AddComponentMenu("Layout/Physical Resolution (Custom)", 102)]
	public class PhysicalResolutionCustom : UIBehaviour
	{
		public enum Unit
		{
			Centimeters,
			Millimeters,
			Inches,
			Points,
			Picas
		}

		private Canvas m_Canvas;

		// Physical unit.
		[SerializeField] protected Unit m_Unit = Unit.Points;

		// The DPI to assume if the screen DPI is not known.
		[SerializeField] protected float m_DefaultDPI = 96f;

		public Unit unit { get { return m_Unit; } set { m_Unit = value; m_PrevDpi = -1f; } }

		public float defaultDPI { get { return m_DefaultDPI; } set { m_DefaultDPI = value; m_PrevDpi = -1f; } }

		private float m_PrevDpi = -1f;

		protected PhysicalResolutionCustom()
		{
		}

		protected override void OnEnable()
		{
			m_Canvas = GetComponent<Canvas>();
			SetScaleFactor();
		}

		protected virtual void Update()
		{
			SetScaleFactor();
		}

		protected virtual void SetScaleFactor()
		{
			// Only recomputes when the DPI changes, so calling it every frame from Update is
			// cheap.
			float dpi = ScreenDPI.DPI;

			if (m_Canvas == null || dpi == m_PrevDpi)
				return;

			m_PrevDpi = dpi;

			// A DPI of 0 means unknown, so m_DefaultDPI is used instead.
			float refDpi = (dpi == 0) ? m_DefaultDPI : dpi;
			float refUnitsPerPhysicalUnit = 1;

			switch(m_Unit)
			{
				case Unit.Centimeters:
					refUnitsPerPhysicalUnit = 2.54f;  //2.54 cm to an inch.
					break;
				case Unit.Millimeters:
					refUnitsPerPhysicalUnit = 25.4f;  //25.4 mm to an inch.
					break;
				case Unit.Inches:
					refUnitsPerPhysicalUnit = 1;
					break;
				case Unit.Points:
					refUnitsPerPhysicalUnit = 72;
					break;
				case Unit.Picas:
					refUnitsPerPhysicalUnit = 6;
					break;
			}

			// Set the scale relative to the reference DPI and number of units required per physical unit.
			m_Canvas.scaleFactor = refDpi / refUnitsPerPhysicalUnit;
		}
	}
}
