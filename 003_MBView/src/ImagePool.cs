/*
 * Caches loaded images by file name through weak references, so an image no one holds can be
 * collected and is then reloaded from disk on its next request.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MBView
{
    public class ImagePool
    {
        public static readonly ImagePool Pool = new ImagePool();

        private readonly Dictionary<string, WeakReference> _images;

        private ImagePool()
        {
            _images = new Dictionary<string, WeakReference>();
        }

        public bool Contains(string name)
        {
            // True only while the cached image is still alive.
            return _images.TryGetValue(name, out WeakReference value) && value.Target != null;
        }

        public Image this[string name]
        {
            get
            {
                // The target is read once, so a collection in between cannot turn it into null.
                if (!_images.TryGetValue(name, out WeakReference weakReference) || !(weakReference.Target is Image cached))
                {
                    // A miss or a collected entry reloads the file and replaces the entry; a
                    // missing file makes Image.FromFile throw.
                    Image img = Image.FromFile(name);
                    _images[name] = new WeakReference(img);
                    return img;
                }

                return cached;
            }
        }
    }
}
