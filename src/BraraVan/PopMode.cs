/*
 * Declares a three-value mode enum; None, value zero, is its default.
 */
namespace BraraVan
{
	public enum PopMode
	{
		None,
		Snape,
		Cauldron
	}
}
