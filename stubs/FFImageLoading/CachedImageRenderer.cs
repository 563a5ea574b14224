// Stand-in for the image renderer package: Init is written to the log, nothing else.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
            System.Diagnostics.Debug.WriteLine("CachedImageRenderer.Init(" + enableFastRenderer + ")");
        }
    }
}
