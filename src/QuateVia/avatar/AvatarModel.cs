/*
 * Enumerations that name avatar ear, eyebrow and head models and facial expressions, each numbered
 * from zero in declared order.
 */
namespace QuateVia.avatar
{
	public enum EarModel
	{
		Ears1,
		Ears2,
		Ears3,
		Ears4,
		Ears5
	}

	public enum ExpressionName
	{
		Normal,
		Laugh,
		Smile,
		Sad,
		Disappointed,
		Angry,
		Surprised,
		Nervous,
		Furious,
		Evil,
		Tired
	}

	public enum EyeBrowModel
	{
		EyeBrows1,
		EyeBrows2,
		EyeBrows3,
		EyeBrows4,
		EyeBrows5,
		EyeBrows6
	}

	public enum HeadModel
	{
		Head1,
		Head2,
		Head3,
		Head4,
		Head5,
		Head6
	}
}
