/*
 * Turns bitmap data on a clipboard or drag data object into a board image: CanHandleObject checks
 * for the Bitmap format, and HandleObject reads it, converts it to 24-bit BGR and passes it to the
 * dropped item or to a given callback.
 */
using Pinboard.Import;
using Pinboard.Interop.Importer;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Pinboard.Import
{
    internal class BitmapPasteHandler : IPasteHandler
    {
        public bool CanHandleObject(IDataObject dataObject)
        {
            return dataObject.GetDataPresent(DataFormats.Bitmap);
        }

        public Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, Task<bool>> confirm)
        {
            return HandleObject(dataObject, b => { dropItem.Add(b, ""); /* no source available */ });
        }

        internal Task HandleObject(IDataObject dataObject, Action<BitmapSource> HandleBitmap)
        {
            // Any failure, including a cast error when the data is not a BitmapSource, is only
            // traced as a warning, and the returned task is already completed in every case.
            try
            {
                var bitmapSource = (BitmapSource)dataObject.GetData(DataFormats.Bitmap);

                var correctAlphaFormatBitmapSource = new FormatConvertedBitmap();
                correctAlphaFormatBitmapSource.BeginInit();
                correctAlphaFormatBitmapSource.Source             = bitmapSource;
                // Bgr24 carries no alpha channel, so transparent pixels lose their transparency in
                // the converted image.
                correctAlphaFormatBitmapSource.DestinationFormat  = PixelFormats.Bgr24;
                correctAlphaFormatBitmapSource.EndInit();

                HandleBitmap(correctAlphaFormatBitmapSource);
            }
            catch(Exception e)
            {
                Trace.TraceWarning("BitmapPasteHandler.HandleObject: Could not paste image: " + e);
            }
            return Task.CompletedTask;
        }
    }
}
