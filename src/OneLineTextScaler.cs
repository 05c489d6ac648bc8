using UnityEngine;

/// <summary>
/// Tekstin skaalaus siten että se mahtuu määriteltyyn aluerajaan jossa määritellään myös minimi/maksimi koko.
/// </summary>
[RequireComponent(typeof(TextMesh))]
public class OneLineTextScaler : MonoBehaviour
{
	/// <summary>
	/// Multiplier applied to characterSize on each fitting step; values at or above 0.99 are capped
	/// to 0.99 in ScaleToFit so the loop always shrinks.
	/// </summary>
	public float scaleFactor = 0.98f;   //tavoitellaan pientä steppiä suurempaa arvoa säilyttääksemme luettavuuden mahdollisimman pitkään
	public Vector2 textAreaSize = Vector2.one;

	TextMesh m_textMesh;
	/// <summary>
	/// Rendered text size from the last fit; LateUpdate compares against it to notice text changes.
	/// </summary>
	Vector2 lastBounds;  //viimeksi tunnettu kuvan koko

	private Transform _transform;  //cached transform
	private Renderer textRenderer;  //tekstin kokoa voidaan muuttaa järkevästi vasta kun sen kuvan kokoa saadaan tietää
	private float initialCharSize;
	/// <summary>
	/// textAreaSize used by the last fit, in local units before lossyScale.
	/// </summary>
	Vector2 lastTextArea;

	//visualisoidaan muokattava alue editorissa
	void OnDrawGizmos()
	{
		Vector2 area = GetArea();
		Gizmos.color = Color.green;
		Gizmos.DrawWireCube(transform.position, new Vector3(area.x, area.y, 0));

		if(m_textMesh != null)
		{
			Bounds bounds = textRenderer.bounds;
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireCube(bounds.center, bounds.size);	
		}

	}

	/// <summary>
	/// Returns textAreaSize in world units, e.g. a 2x1 area under lossyScale 0.5 gives 1x0.5, so it
	/// can be compared with renderer bounds.
	/// </summary>
	Vector2 GetArea()
	{
		// OnDrawGizmos can run in the editor before Awake has cached the transform.
		if(!_transform) _transform = transform;
		Vector2 area = textAreaSize;
		Vector3 scale = _transform.lossyScale;
		area.x *= scale.x;
		area.y *= scale.y;
		return area;
	}

	void Awake()
	{
		m_textMesh = GetComponent<TextMesh>();
		_transform = transform;
		textRenderer = m_textMesh.GetComponent<Renderer>();
		initialCharSize = m_textMesh.characterSize;

	}

	/// <summary>
	/// Kutsu kun et ole varma että on ajettu (tekstin tai koon muutos)
	/// </summary>
	public void ScaleToFit()
	{
		// Always starting from the initial size lets text grow back after it gets shorter, instead
		// of only ever shrinking.
		m_textMesh.characterSize = initialCharSize;  //resetoidaan aina aluksi, jotta arpommien tulkinta on aina paras mahdollinen
		Vector2 area = GetArea();
		int numIterations = 0;

		//tehdään ensimmäinen iteraatio, joka antaa hyvän tuloksen helposti kerralla
		Vector2 size = textRenderer.bounds.size;
		lastBounds = size;

		if (size.x > area.x || size.y > area.y)
		{
			// Ratio of squared diagonals, e.g. area 4x3 against text 8x6 gives 25/100 = 0.25.
			float currRatio = area.sqrMagnitude / size.sqrMagnitude;  //neliöjuuren sijaan käytetään neliöiden suhdetta
			float normalisedSize = initialCharSize;
			// Cube then fifth root gives currRatio^0.6; with 0.25 that is about 0.435, a first
			// guess that the loop then refines.
			float newSize = normalisedSize * Mathf.Pow(currRatio * currRatio * currRatio, 0.2f);  //currRatio^0.6
			// Never larger than the initial size, so the first guess can only shrink the text.
			m_textMesh.characterSize = Mathf.Min(initialCharSize, newSize);

			float safeFactor = Mathf.Min(scaleFactor, 0.99f); //iteroidun skaalaus ei toimi jos skaalauskerroin on 1.0
			// At most 100 shrink steps; at 0.98 per step that is roughly a factor 0.13 below the
			// first guess, and the text may still overflow after that.
			while (numIterations++ < 100)  //skaalataan skaalauskertoimilla kunnes se on mahdollisimman suuri ja teksti mahtuu laatikkoon
			{
				//laske tekstiboundingboksi uudelleen
				size = textRenderer.bounds.size;
				lastBounds = size;
				if (size.x <= area.x && size.y <= area.y)
					break;  //laatikko täyttyy

				float nextScale = m_textMesh.characterSize * safeFactor;
				// Guards against a zero or negative size, which would never fit and would loop to
				// the cap.
				if (nextScale <= 0)
					break;
				m_textMesh.characterSize = nextScale;
			}
		}
		// Stores the unscaled area, matching what LateUpdate reads from textAreaSize.
		lastTextArea = textAreaSize;
	}

	void LateUpdate()
	{
		//skaalataan uudelleen, jos alue tai tekstin koko on muuttunut
		Vector2 area = textAreaSize;
		Vector2 bounds = textRenderer.bounds.size;
		float changeX = area.x - lastTextArea.x;
		float changeY = area.y - lastTextArea.y;
		float boundX = bounds.x - lastBounds.x;
		float boundY = bounds.y - lastBounds.y;


		// Squared change above 0.0001 means a change of more than 0.01 units in any dimension,
		// which ignores float jitter from the last fit.
		if ((changeX * changeX > 0.0001f)  || (changeY * changeY > 0.0001f) || (boundX * boundX > 0.0001f) || (boundY * boundY > 0.0001f))
			ScaleToFit();
	}

}
