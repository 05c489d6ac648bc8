using Candlelight;
using UnityEngine;
using UnityEngine.Serialization;

namespace QuateVia.avatar
{
	/// <summary>
	/// Base class for avatar model to handle facial expressions.
	/// </summary>
	public abstract class BaseAvatarExpressions : MonoBehaviour
	{
		/// <summary>
		/// Hold time in seconds used by the random expression helpers when none is given.
		/// </summary>
		public const float DEFAULT_EXPRESSION_DURATION = 1.5f;

		/// <summary>
		/// The backing field is clamped to -1..1 both in the inspector and by the Happiness setter.
		/// </summary>
		[SerializeField, PropertyBackingField("Happiness", typeof(RangeAttribute), -1f, 1f)]
		protected float _happiness = 0f;

		/// <summary>
		/// Keeps values saved under the old field name after the rename.
		/// </summary>
		[FormerlySerializedAs("HoldExpression")]
		public bool holdExpression;


		public virtual float Happiness
		{
			get
			{
				return _happiness;
			}
			set
			{
				_happiness = Mathf.Clamp(value, -1f, 1f);
			}
		}


		/// <summary>
		/// Sets the avatar face to the provided expression.
		/// </summary>
		/// <param name="holdForSeconds">The time duration for which the avatar should display the expression.</param>
		public void SetCurrentExpression(ExpressionName expression, float holdForSeconds)
		{
			// The expression enum name is passed on as the string key, so enum names must match
			// the expression names the subclass knows.
			SetCurrentExpression(expression.ToString(), holdForSeconds);
		}

		/// <summary>
		/// Sets the avatar face to the provided expression.
		/// </summary>
		public void SetCurrentExpression(ExpressionName expressionName)
		{
			SetCurrentExpression(expressionName.ToString());
		}

		/// <summary>
		/// Random.value is in 0..1, so a threshold of 0.7 gives about a 70/30 split.
		/// </summary>
		public void SetRandomHappyExpression(float holdForSeconds = DEFAULT_EXPRESSION_DURATION)
		{
			// 70% Smile, 30% laugh
			SetCurrentExpression(Random.value < 0.7f ? ExpressionName.Smile : ExpressionName.Laugh, holdForSeconds);
		}

		public void SetRandomSadExpression(float holdForSeconds = DEFAULT_EXPRESSION_DURATION)
		{
			// 50% Disappointed, 50% sad
			SetCurrentExpression(Random.value < 0.5f ? ExpressionName.Disappointed : ExpressionName.Sad, holdForSeconds);
		}

		public void SetRandomAngryExpression(float holdForSeconds = DEFAULT_EXPRESSION_DURATION)
		{
			// 70% Evil, 30% tired
			SetCurrentExpression(Random.value < 0.7f ? ExpressionName.Evil : ExpressionName.Tired, holdForSeconds);
		}

		/// <summary>
		/// Subclasses map the name to the actual face; the overload without a duration leaves the
		/// hold time to the subclass.
		/// </summary>
		public abstract void SetCurrentExpression(string expressionName, float holdForSeconds);
		public abstract void SetCurrentExpression(string expressionName);
	}
}
