using QuateVia.levelselector.map;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map {
	/// <summary>
	/// A line path that consists of a set of step sprites.
	/// </summary>
	public class StepPath : MapPath {
		/// <summary>
		/// Returned by the alpha getters when there are no steps.
		/// </summary>
		private const float INVALID_ALPHA_VALUE = -1.0f;

		private int stepCount;

		[SerializeField]
		private Sprite m_stepSprite;
		public float relativeStepSpace;
		public Vector3 stepScale = Vector3.one;
		public Color stepColor;

		[SerializeField]
		private float m_t = 1.0f;
		private List<SpriteRenderer> m_steps = new List<SpriteRenderer>();

		public Sprite StepSprite {
			get {
				return m_stepSprite;
			}

			set {
				m_stepSprite = value;
				UpdatePath();
			}
		}

		public override IList<Grid.Coordinate> PathCoordinates {
			get {
				return base.PathCoordinates;
			}
			set {
				base.PathCoordinates = value;
				UpdatePath();
			}
		}

		public override float Progress {
			set {
				if (Mathf.Abs(m_t - value) > 0.001f) {
					m_t = value;
					UpdatePath();
				}
			}

			get {
				return m_t;
			}
		}

		// Alpha value of steps, one value for all, rule as the first and last steps.
		public float Alpha {
			get {
				return LastStepAlpha;
			}
			set {
				if (Alpha != value) {
					float previousRange = LastStepAlpha - FirstStepAlpha;
					SetAlpha(Mathf.Clamp((value - previousRange), 0.0f, 1.0f), value);
				}
			}
		}
		// Opacity of the first step in the path.
		public float FirstStepAlpha {
			get {
				return (StepCount > 0 ? m_steps[0].color.a : INVALID_ALPHA_VALUE);
			}
			set {
				if (FirstStepAlpha != value) {
					SetAlpha(value, LastStepAlpha);
				}
			}
		}
		// Opacity of the last step in the path.
		public float LastStepAlpha {
			get {
				return (StepCount > 0 ? m_steps[StepCount - 1].color.a : INVALID_ALPHA_VALUE);
			}
			set {
				if (LastStepAlpha != value) {
					SetAlpha(FirstStepAlpha, value);
				}
			}
		}

		/// <summary>
		/// Number of visible steps; m_steps can hold more, hidden ones.
		/// </summary>
		public int StepCount {
			get {
				if (m_steps.Count < stepCount) {
					throw new System.IndexOutOfRangeException("Step count is larger than the allocated step array.");
				}
				return stepCount;
			}
		}
		
		/// <summary>
		/// Sets the alpha value for the steps linearly from first to last value.
		/// </summary>
		/// <param name="firstStepAlpha">Transparency of the first step.</param>
		/// <param name="lastStepAlpha">Transparency of the last step.</param>
		public void SetAlpha(float firstStepAlpha, float lastStepAlpha) {
			if (StepCount > 0) {
				// Divides by the count, not count minus one, so the last step is set directly to
				// its target instead of landing one increment short.
				float alphaIncrement =
					(lastStepAlpha - firstStepAlpha) / StepCount;
				float currentAlpha = firstStepAlpha;
				for (int i = 0; i < StepCount; ++i) {
					Color clr = m_steps[i].color;
					clr.a = (i == StepCount - 1 ? lastStepAlpha : currentAlpha);
					m_steps[i].color = clr;
					currentAlpha += alphaIncrement;
				}
			}
		}

		/// <summary>
		/// Position a step in the path.
		/// </summary>
		/// <param name="step">Step transform.</param>
		/// <param name="stepIndex">Index of this step.</param>
		/// <param name="stepCount">Total number of steps in the path.</param>
		/// <param name="stepLength">Individual step length.</param>
		public virtual void PositionStep(Transform step, int stepIndex, int stepCount, float stepLength) {
			// Places steps by their share of the full path, so revealing more steps never moves
			// those already shown.
			float t = (float)stepIndex / (float)stepCount;
			step.position = curve.PointAt(t);
			step.rotation = Quaternion.LookRotation(-grid.transform.forward, curve.DirectionAt(t));
		}

		/// <summary>
		/// Rebuilds steps for the visible share m_t of the curve, reusing and hiding cached steps
		/// instead of destroying them.
		/// </summary>
		private void UpdatePath() {
			float pathLength = curve.Length;
			if (pathLength > 0.001f && m_stepSprite != null) {
				float stepSpace = m_stepSprite.bounds.size.y * relativeStepSpace;
				float stepLength = m_stepSprite.bounds.size.y + stepSpace;
				// Step length is sprite height plus spacing; a 10 long path with 1 high steps and
				// 0.5 spacing gives 6 steps.
				int totalStepCount = (int)(pathLength / stepLength);

				// Create steps as they are needed.
				int newCount = (int)(pathLength * m_t / stepLength);
				for (int i = 0; i < newCount; ++i) {
					bool updatePosition = true;
					SpriteRenderer step;
					if (i < m_steps.Count) {
						step = m_steps[i];
						// Steps that stayed active keep their position; only newly shown or
						// created ones are placed again.
						updatePosition = !step.gameObject.activeSelf;
						step.gameObject.SetActive(true);
					}
					else {
						step = new GameObject("Step " + i).AddComponent<SpriteRenderer>();
						step.transform.parent = transform;
						step.transform.localScale = stepScale;
						step.sprite = m_stepSprite;
						step.sortingLayerName = "Background";
						step.sortingOrder = 0;
						step.GetComponent<SpriteRenderer>().color = stepColor;
						m_steps.Add(step);
					}

					if (updatePosition)
						PositionStep(step.transform, i, totalStepCount, stepLength);
				}

				// Hide steps outside the new range.
				for (int i = newCount; i < m_steps.Count; ++i) {
					m_steps[i].gameObject.SetActive(false);
				}

				stepCount = newCount;

				// Update opacity of the steps.
				SetAlpha(FirstStepAlpha, LastStepAlpha);
			}
		}
	}
}
