// Stand-in for Splat.Drawing's IBitmap (that package is not served): the image LoadImageFromUrl returns.
namespace Splat
{
    public interface IBitmap
    {
    }
}
