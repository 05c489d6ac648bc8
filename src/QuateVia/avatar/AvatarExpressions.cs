using Candlelight;
using UnityEngine;

namespace QuateVia.avatar
{
	public class AvatarExpressions : BaseAvatarExpressions
	{
		public float HoldExpressionFor { get; set; }
		public override float Happiness
		{
			get
			{
				return _happiness;
			}

			set
			{
				// Every set is clamped to -1..1 and redraws the face.
				_happiness = Mathf.Clamp(value, -1, 1);
				UpdateSkin();
			}
		}
	
		[SerializeField]
		private SkinnedMeshRenderer skin;

		public void Start()
		{
			if (skin == null)
			{
				var head = transform.FindTransformInChildren("HeadModel").gameObject;
				skin = head.GetComponent<SkinnedMeshRenderer>();
			}
			UpdateSkin();
		}

		private void UpdateSkin()
		{
			if (skin != null)
			{
				// Sad drives shape 3 and happy drives shape 2, each scaled 0..100; e.g. -0.5 sets
				// shape 3 to 50.
				skin.SetBlendShapeWeight(3, _happiness < 0 ? -_happiness * 100 : 0);
				skin.SetBlendShapeWeight(2, _happiness > 0 ? _happiness * 100 : 0);
			}
		}

		// Update is called once per frame
		public void Update()
		{
			if (holdExpression) return;
			if (HoldExpressionFor > 0)
			{
				HoldExpressionFor -= Time.deltaTime;
				return;
			}
			// Happiness fades at 0.15 per second (from 1 takes about 6.7 s) and sadness at 0.4 per
			// second (about 2.5 s). Each fade stops at 0 rather than crossing it.
			if (Happiness > 0)
			{
				Happiness -= Time.deltaTime * 0.15f;
				if (Happiness < 0) Happiness = 0;
			}
			if (Happiness < 0)
			{
				Happiness += Time.deltaTime * 0.4f;
				if (Happiness > 0) Happiness = 0;
			}
		}

		/// <summary>
		/// The face has only the happy and sad shapes: the names that the base class's random
		/// helpers use as happy (Smile, Laugh) or sad (Sad, Disappointed) show as full happiness or
		/// sadness, held for the given time; any other name shows a neutral face.
		/// </summary>
		public override void SetCurrentExpression(string expressionName, float holdForSeconds)
		{
			ExpressionName expression;
			if (!System.Enum.TryParse(expressionName, true, out expression))
				expression = ExpressionName.Normal;
			switch (expression)
			{
				case ExpressionName.Smile:
				case ExpressionName.Laugh:
					Happiness = 1;
					break;
				case ExpressionName.Sad:
				case ExpressionName.Disappointed:
					Happiness = -1;
					break;
				default:
					Happiness = 0;
					break;
			}
			HoldExpressionFor = holdForSeconds;
		}

		public override void SetCurrentExpression(string expressionName)
		{
			SetCurrentExpression(expressionName, DEFAULT_EXPRESSION_DURATION);
		}
	}
}
