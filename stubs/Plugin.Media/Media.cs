// Stand-in for the device's media plugin: picking a photo returns the file the host names in
// CrossMedia.NextPhotoPath (once); none named means the user cancelled.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class PickMediaOptions
    {
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }
}

namespace Plugin.Media
{
    public class MediaImplementation
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var path = CrossMedia.NextPhotoPath;
            CrossMedia.NextPhotoPath = null;
            return Task.FromResult(path == null ? null : new MediaFile(path));
        }
    }

    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();

        /// <summary>The photo the user picks next, named by the host; null when the user cancels.</summary>
        public static string NextPhotoPath { get; set; }
    }
}
