/*
 * Holds a glyph's placement offset and advance, and the + operator adds all four fields
 * separately, so xAdvance 3 plus 2 gives 5.
 */
using System;
using UnityEngine.Serialization;

namespace TMPro
{
	[Serializable]
	public struct GlyphValueRecord
	{
		public static GlyphValueRecord operator +(GlyphValueRecord a, GlyphValueRecord b)
		{
			GlyphValueRecord result;
			result.xPlacement = a.xPlacement + b.xPlacement;
			result.yPlacement = a.yPlacement + b.yPlacement;
			result.xAdvance = a.xAdvance + b.xAdvance;
			result.yAdvance = a.yAdvance + b.yAdvance;
			return result;
		}

		public float xPlacement;

		public float yPlacement;

		public float xAdvance;

		public float yAdvance;
	}
}
