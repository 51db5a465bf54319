// Does the shell's part for the thumbnail handler: hands a .sketch file's stream in, asks for the
// image and saves it as PNG. Usage: ThumbnailExample <file.sketch> <image.png>
using System;
using System.Drawing.Imaging;
using System.IO;

using Qualadex.ExplorerExtension;

namespace ThumbnailExample
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            using (var stream = File.OpenRead(args[0]))
            {
                var handler = new ThumbnailHandler();
                handler.Initialize(stream);
                var image = handler.GetThumbnail(256);
                if (image == null)
                    return 1;

                Console.WriteLine("{0}x{1}", image.Width, image.Height);
                image.Save(args[1], ImageFormat.Png);
                return 0;
            }
        }
    }
}
