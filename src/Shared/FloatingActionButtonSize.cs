/*
 * Size choices for the floating action button, Normal and Mini, with explicit values 0 and 1.
 */
namespace ObbeVan.Shared
{
	public enum FloatingActionButtonSize
	{
		Normal = 0,
		Mini = 1
	}
}
