/*
 * Resolves an image name through the shared pool, falling back to an error image when the file is
 * neither cached nor on disk.
 */
using System;
using System.Drawing;
using System.IO;

namespace MBView
{
    public class ImageProvider
    {
        public static readonly ImageProvider Provider = new ImageProvider(ErrorImagePath);
        public const string ErrorImagePath = "./Std/pngs/error.png";

        private readonly Image _defaultImage;

        public ImageProvider(string defaultImagePath)
        {
            // Without the error image file, the fallback is null.
            _defaultImage = File.Exists(defaultImagePath) ? Image.FromFile(defaultImagePath) : null;
        }

        public Image this[string name]
        {
            get
            {
                return ImagePool.Pool.Contains(name) || File.Exists(name) ? ImagePool.Pool[name] : _defaultImage;
            }
        }
    }
}
