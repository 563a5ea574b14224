/*
 * Two menu icon variants: a plain icon, or one marked with a dot.
 */
namespace TellaLor.UI
{
	public enum MenuIconType
	{
		WithoutDot,
		WithDot,
	}
}
