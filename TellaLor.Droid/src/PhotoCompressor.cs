/*
 * Decodes an image file into a Bitmap and re-encodes it as JPEG at the given quality into a new
 * MemoryStream.
 */
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using TellaLor.Core.Source;

namespace TellaLor.Droid
{
    public class PhotoCompressor : IPhotoCompressor
    {
        public async Task<Stream> CompressImageAsync(string imagePath, int quality)
        {
            MemoryStream outputStream = new MemoryStream();
            var bitmap = await BitmapFactory.DecodeFileAsync(imagePath);
            await bitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, quality, outputStream);
            bitmap.Dispose();
            // Writing leaves the stream's Position at its end, so readers must rewind it first.
            return outputStream;
        }
    }
}
