/*
 * Supplies Android services through the Xamarin.Forms DependencyService: the storage root, the
 * app's version name, JPEG thumbnail creation and ending the process. The methods share no state.
 * CreateThumbnail decodes and scales on a thread-pool task and reports failure by returning false
 * instead of throwing.
 */
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using CaldaNo.Helpers;
using System;
using System.IO;
using System.Threading.Tasks;
using Application = Android.App.Application;
using Environment = Android.OS.Environment;

[assembly: Xamarin.Forms.Dependency(typeof(CaldaNo.Droid.Helpers.PlatformTools))]

namespace CaldaNo.Droid.Helpers
{
    class PlatformTools : IPlatformTools
    {
        public string GetStoragePath()
        {
            // When storage is mounted, this returns the absolute external root. Read-only, shared
            // or ejecting storage gives an empty string. Any other state falls through to the
            // DirectoryDocuments name constant, which is not an absolute path.
            switch (Environment.ExternalStorageState)
            {
                case Environment.MediaMounted:
                    return Environment.ExternalStorageDirectory.AbsolutePath;

                case Environment.MediaMountedReadOnly:
                case Environment.MediaShared:
                case Environment.MediaEjecting:
                    return string.Empty;
            }
            return Environment.DirectoryDocuments;
        }

        public string GetVersion()
        {
            try
            {
                var manager = Application.Context.PackageManager;
                // A lookup that throws yields an empty version string.
                var info = manager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.MetaData);
                return info.VersionName;
            }
            catch
            {
                return string.Empty;
            }
        }

        public async Task<bool> CreateThumbnail(string source, string destination, int width)
        {
            try
            {
                await Task.Run(() =>
                {
                    BitmapFactory.Options options = new BitmapFactory.Options();
                    // With InJustDecodeBounds set, the first decode only fills OutWidth and
                    // OutHeight and returns no bitmap, so the full image is never loaded to
                    // measure it.
                    options.InJustDecodeBounds = true;
                    options.InPurgeable = true;

                    using (options)
                    {
                        using (BitmapFactory.DecodeFile(source, options))
                        {
                            int scale = 1;
                            // Doubles the sample size until the subsampled width is no more than
                            // the target. For a 4000-pixel width and a target of 600, the steps go
                            // 4000, 2000, 1000, 500, which gives scale 8.
                            while (options.OutWidth / scale > width)
                            {
                                scale *= 2;
                            }

                            options.InSampleSize = scale;
                            options.InJustDecodeBounds = false;
                            using (Bitmap bmp = BitmapFactory.DecodeFile(source, options))
                            {
                                // If the second decode returns null, no file is written but the
                                // method still returns true.
                                if (bmp != null)
                                {
                                    // Scales to exactly the requested width, which can enlarge the
                                    // image. A 500×375 decode with width 600 gives aspect 1.2 and
                                    // height 450.
                                    double aspect = (double)width / bmp.GetBitmapInfo().Width;
                                    int height = (int)(aspect * bmp.GetBitmapInfo().Height);

                                    // Caps the height at 2048 and recomputes the width to keep
                                    // proportions. A 500×2000 decode with width 600 first gives
                                    // height 2400, so the aspect becomes 2048/2000 = 1.024, which
                                    // gives a width of 512.
                                    if (height > 2048)
                                    {
                                        aspect = 2048.0 / bmp.GetBitmapInfo().Height;
                                        width = (int)(aspect * bmp.GetBitmapInfo().Width);
                                        height = 2048;
                                    }

                                    using (var b = Bitmap.CreateScaledBitmap(bmp, width, height, true))
                                    {
                                        using (var stream = File.Create(destination))
                                        {
                                            // File.Create overwrites any existing destination, and
                                            // the image is written as JPEG at quality 90.
                                            b.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Quit()
        {
            // Ends the app's own process at once, without running activity lifecycle callbacks.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }
}
