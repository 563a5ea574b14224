/*
 * Two color palettes, Branded and Gray, fixed at values 0 and 1.
 */
namespace TellaLor.Core
{
    public enum ColorPaletteNames
    {
        Branded = 0,
        Gray = 1
    }
}
