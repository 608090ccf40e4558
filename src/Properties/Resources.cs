/*
 * Loads four PNG images embedded in the assembly and caches each in its own static field. Each
 * property fills its field on first read through Load and returns that stored Image afterwards.
 * Load copies the decoded image into a Bitmap, so both the resource stream and the first image can
 * be disposed.
 */
using System.Drawing;
using System.IO;

namespace Tetra.FeatureRepository.Properties
{
    /// <summary>
    /// The images embedded from Resources\*.png, each loaded once.
    /// </summary>
    internal static class Resources
    {
        private static Image _loadingIcon;
        private static Image _finishedInformation;
        private static Image _error;
        private static Image _preview;

        internal static Image LoadingIcon
        {
            // Every later read returns the same Image instance, so all callers share it, and
            // disposing it would break it for each of them.
            get { return _loadingIcon ?? (_loadingIcon = Load("LoadingIcon")); }
        }

        internal static Image FinishedInformation
        {
            get { return _finishedInformation ?? (_finishedInformation = Load("FinishedInformation")); }
        }

        internal static Image Error
        {
            get { return _error ?? (_error = Load("Error")); }
        }

        internal static Image Preview
        {
            get { return _preview ?? (_preview = Load("Preview")); }
        }

        private static Image Load(string name)
        {
            // The manifest name is the namespace prefix, the image name and ".png", so "Error" is
            // looked up as Tetra.FeatureRepository.Resources.Error.png.
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("Tetra.FeatureRepository.Resources." + name + ".png"))
            using (Image image = Image.FromStream(stream))
            {
                // Image.FromStream needs its stream for the image's lifetime, so a copy is kept.
                return new Bitmap(image);
            }
        }
    }
}
