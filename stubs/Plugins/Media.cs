// Stand-in for the Xam.Plugin.Media package (not served here). Camera and gallery are devices: a
// photo taken or picked is a new copy of the image file handed in with NextImage, or null (the
// user cancelled) when none was.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
    }
}

namespace Plugin.Media
{
    public class MediaStandIn
    {
        /// <summary>The image the camera or gallery hands back next; used once.</summary>
        public string NextImage { get; set; }

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Hand());

        public Task<MediaFile> PickPhotoAsync() => Task.FromResult(Hand());

        MediaFile Hand()
        {
            var source = NextImage;
            NextImage = null;
            if (string.IsNullOrEmpty(source) || !File.Exists(source)) return null;
            var copy = Path.Combine(Path.GetTempPath(), "IMG_" + Guid.NewGuid().ToString("N") + Path.GetExtension(source));
            File.Copy(source, copy);
            return new MediaFile(copy);
        }
    }

    public static class CrossMedia
    {
        public static MediaStandIn Current { get; } = new MediaStandIn();
    }
}
