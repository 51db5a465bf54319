// Stand-in for SharpShell's SharpThumbnailHandler, the base class of an Explorer thumbnail handler.
// The shell's two calls (hand in the file's stream, ask for the image) are plain methods here; the COM
// side (IStream, HBITMAP, registration) is left out. Log lines go to the standard error stream.
using System;
using System.Drawing;
using System.IO;

namespace SharpShell.SharpThumbnailHandler
{
    public abstract class SharpThumbnailHandler
    {
        /// <summary>
        /// The stream of the file the shell asks a thumbnail for.
        /// </summary>
        protected Stream SelectedItemStream { get; private set; }

        /// <summary>
        /// The shell hands in the file's stream (IInitializeWithStream.Initialize).
        /// </summary>
        public void Initialize(Stream stream)
        {
            SelectedItemStream = stream;
        }

        /// <summary>
        /// The shell asks for the image (IThumbnailProvider.GetThumbnail); null means no thumbnail.
        /// </summary>
        public Bitmap GetThumbnail(uint width)
        {
            return GetThumbnailImage(width);
        }

        protected abstract Bitmap GetThumbnailImage(uint width);

        protected void Log(string message)
        {
            Console.Error.WriteLine(GetType().Name + ": " + message);
        }

        protected void LogError(string message, Exception exception)
        {
            Console.Error.WriteLine(GetType().Name + ": ERROR " + message + ": " + exception);
        }
    }
}
