/*
 * Supplies Explorer thumbnails for .sketch files by reading the selected file as a zip package.
 * The whole item stream is buffered into memory, the archive is opened, and a "thumbnail.png"
 * entry, if present, is decoded into a Bitmap. A missing entry or any exception is logged and
 * yields null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

using Ionic.Zip;

using SharpShell.Attributes;
using SharpShell.SharpThumbnailHandler;

namespace Qualadex.ExplorerExtension
{
    [ComVisible(true)]
    [Guid("DD07A91B-B557-4A85-9B3D-7493ABB2D321")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Qualadex.ExplorerExtension.ThumbnailHandler")]
    [COMServerAssociation(AssociationType.ClassOfExtension, ".sketch")]
    public class ThumbnailHandler
        : SharpThumbnailHandler
    {
        protected override Bitmap GetThumbnailImage(uint width)
        {
            ZipFile z = null;

            try
            {
                // Read the package stream in.
                var stream = new MemoryStream((int)SelectedItemStream.Length);
                SelectedItemStream.CopyTo(stream);
                // The copy leaves the position at the end, so it is rewound before ZipFile reads
                // the archive.
                stream.Position = 0;

                using (z = ZipFile.Read(stream))
                {
                    // Extract thumbnail.
                    if (z.ContainsEntry("thumbnail.png"))
                    {
                        var memoryStream = new MemoryStream();
                        z["thumbnail.png"].Extract(memoryStream);
                        // Extract writes the entry and leaves the position at its end, so the
                        // stream is rewound before Bitmap decodes it.
                        memoryStream.Position = 0;
                        return new Bitmap(memoryStream);
                    }
                }

                Log("No thumbnail was found.");
                return null;
            }
            catch (Exception e)
            {
                LogError("Failed to load thumbnail", e);
                return null;
            }
            finally
            {

                if (z != null)
                    z.Dispose();
            }
        }
    }
}
