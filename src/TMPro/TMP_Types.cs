/*
 * Declares enums and small structs for text layout: page and sprite ranges, parsed tag data,
 * units, overflow, masking, rendering and texture mapping options; none of them holds logic.
 */
namespace TMPro
{
	public enum Compute_DistanceTransform_EventTypes
	{
		Processing,
		Completed
	}

	public enum MaskingOffsetMode
	{
		Percentage,
		Pixel
	}

	public enum MaskingTypes
	{
		MaskOff,
		MaskHard,
		MaskSoft
	}

	/// <summary>
	/// One page's character index range together with its vertical metrics.
	/// </summary>
	public struct TMP_PageInfo
	{
		public int firstCharacterIndex;
		public int lastCharacterIndex;
		public float ascender;
		public float baseLine;
		public float descender;
	}

	public struct TMP_SpriteInfo
	{
		public int spriteIndex;
		public int characterIndex;
		public int vertexIndex;
	}

	public enum TMP_TextElementType
	{
		Character,
		Sprite
	}

	public struct TagAttribute
	{
		public int startIndex;
		public int length;
		public int hashCode;
	}

	/// <summary>
	/// The values are distinct powers of two, so they can be combined bitwise.
	/// </summary>
	public enum TagType
	{
		None = 0,
		NumericalValue = 1,
		StringValue = 2,
		ColorValue = 4
	}

	public enum TagUnits
	{
		Pixels,
		FontUnits,
		Percentage
	}

	public enum TextOverflowModes
	{
		Overflow,
		Ellipsis,
		Masking,
		Truncate,
		ScrollRect,
		Page
	}

	public enum TextRenderFlags
	{
		Render,
		DontRender,
		GetPreferredSizes
	}

	public enum TextureMappingOptions
	{
		Character,
		Line,
		Paragraph,
		MatchAspect
	}

	/// <summary>
	/// Index positions of a value within the source text plus hashes of the tag name and value.
	/// </summary>
	public struct XML_TagAttribute
	{
		public int nameHashCode;
		public int valueStartIndex;
		public int valueDecimalIndex;
		public int valueLength;
		public int valueHashCode;
	}
}
