/*
 * Four paste handlers, each pairing a data-format check with a PasteAsync that writes into the
 * document's whiteboard model at the paste position. Ink becomes model strokes, while bitmaps,
 * image files and text become content elements. Adding to WhiteboardModel.Strokes or Content is
 * what makes DocumentVM show the new items and activate the pages under them. BitmapPasteHandler
 * reuses ImageFileDropPasteHandler.CreateImage, so every pasted image is placed the same way.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using InputFramework.MultiUserControls.Ink;
using Qualadex.Interop.Importer;
using Qualadex.Model;
using Qualadex.ViewModel;

namespace Qualadex.Utilities.Importer.Paste
{
    /// <summary>
    /// Ink in Ink Serialized Format: the strokes become whiteboard strokes, their bounds moved to
    /// the paste position.
    /// </summary>
    internal class ISFPasteHandler : IPasteHandler
    {
        private const string IsfFormat = "Ink Serialized Format";

        public bool CanHandleObject(IDataObject dataObject)
        {
            // Presence alone is not enough; the data must come back as a MemoryStream, which
            // PasteAsync casts to.
            return dataObject.GetDataPresent(IsfFormat) && dataObject.GetData(IsfFormat) is MemoryStream;
        }

        public Task PasteAsync(IDataObject dataObject, Point position, DocumentVM document)
        {
            MemoryStream stream = (MemoryStream)dataObject.GetData(IsfFormat);
            // The stream is rewound so the strokes are read from its start.
            stream.Position = 0;
            StrokeCollection strokes = new StrokeCollection(stream);
            Rect bounds = strokes.GetBounds();
            // The strokes are moved as a group so their top-left lands at the paste position. For
            // bounds at (100,50) and position (300,200), the offset is (200,150).
            Vector offset = position - bounds.TopLeft;

            foreach (System.Windows.Ink.Stroke stroke in strokes)
            {
                // Each ink stroke becomes its own model stroke, keeping pressure. The colour is
                // stored as Color.ToString text, which DocumentVM parses back when drawing.
                document.Model.WhiteboardModel.Strokes.Add(new SimpleStrokeModel
                {
                    Points = new ObservableCollection<SerializableStylusPoint>(stroke.StylusPoints.Select(p =>
                        new SerializableStylusPoint(p.X + offset.X, p.Y + offset.Y, p.PressureFactor))),
                    StrokeWidth = stroke.DrawingAttributes.Width,
                    Color = stroke.DrawingAttributes.Color.ToString()
                });
            }

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A bitmap on the clipboard: stored as a PNG file and placed as an image.
    /// </summary>
    internal class BitmapPasteHandler : IPasteHandler
    {
        public bool CanHandleObject(IDataObject dataObject)
        {
            return dataObject.GetDataPresent(DataFormats.Bitmap);
        }

        public async Task PasteAsync(IDataObject dataObject, Point position, DocumentVM document)
        {
            // The image model refers to its picture by file path, so the bitmap is encoded as PNG
            // and written to a file first.
            BitmapSource bitmap = (BitmapSource)dataObject.GetData(DataFormats.Bitmap);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            byte[] png;
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                png = ms.ToArray();
            }

            string folder = Path.Combine(Path.GetTempPath(), "Qualadex", "Pasted");
            // A "N"-formatted GUID gives each paste its own file name, so earlier pastes are not
            // overwritten.
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".png");
            // Only the disk work runs on a pool thread; the content is added after the await.
            await Task.Run(() =>
            {
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(path, png);
            });

            document.Model.WhiteboardModel.Content.Add(ImageFileDropPasteHandler.CreateImage(path, bitmap.Width, bitmap.Height, position));
        }
    }

    /// <summary>
    /// Image files dropped or chosen in the import dialog: each becomes an image, placed side by
    /// side from the paste position.
    /// </summary>
    internal class ImageFileDropPasteHandler : IPasteHandler
    {
        private static readonly string[] Extensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        public bool CanHandleObject(IDataObject dataObject)
        {
            string[] files = dataObject.GetData(DataFormats.FileDrop) as string[];
            // Every dropped file must have a listed extension; the extension is lower-cased, so
            // ".PNG" matches.
            return files != null && files.Length > 0 && files.All(f => Extensions.Contains(Path.GetExtension(f).ToLowerInvariant()));
        }

        public async Task PasteAsync(IDataObject dataObject, Point position, DocumentVM document)
        {
            string[] files = (string[])dataObject.GetData(DataFormats.FileDrop);
            double x = position.X;
            foreach (string file in files)
            {
                // OnLoad decodes the image at once, so its Width and Height are ready for sizing.
                byte[] data = await Task.Run(() => File.ReadAllBytes(file));
                BitmapFrame frame = BitmapFrame.Create(new MemoryStream(data), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                ImageModel image = CreateImage(file, frame.Width, frame.Height, new Point(x, position.Y));
                document.Model.WhiteboardModel.Content.Add(image);
                // Images are laid out in a row with a 20-unit gap: a 400-wide image at x=100 puts
                // the next one at x=520.
                x += image.Width + 20;
            }
        }

        internal static ImageModel CreateImage(string path, double width, double height, Point position)
        {
            // The matrix only translates, placing the image's top-left at position. The Url is the
            // given path as it stands.
            return new ImageModel
            {
                Url = path,
                Width = width,
                Height = height,
                Transformation = new Matrix(1, 0, 0, 1, position.X, position.Y)
            };
        }
    }

    /// <summary>
    /// Text on the clipboard: placed as a text element sized to the text.
    /// </summary>
    internal class TextPasteHandler : IPasteHandler
    {
        public bool CanHandleObject(IDataObject dataObject)
        {
            // Empty or whitespace-only text is refused; as this is the last handler in the list,
            // such data cannot be pasted.
            return !string.IsNullOrWhiteSpace(GetText(dataObject));
        }

        public Task PasteAsync(IDataObject dataObject, Point position, DocumentVM document)
        {
            string text = GetText(dataObject);
            TextModel model = new TextModel { Text = text };
            // The text is measured in Segoe UI at the model's font size, so the element's size
            // fits the text.
            FormattedText formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), model.FontSize, Brushes.Black, 1.0);
            model.Width = formatted.WidthIncludingTrailingWhitespace;
            model.Height = formatted.Height;
            model.Transformation = new Matrix(1, 0, 0, 1, position.X, position.Y);
            document.Model.WhiteboardModel.Content.Add(model);
            return Task.CompletedTask;
        }

        private static string GetText(IDataObject dataObject)
        {
            // Unicode text is preferred, with plain text as fallback; data that is not a string
            // yields null.
            return (dataObject.GetData(DataFormats.UnicodeText) ?? dataObject.GetData(DataFormats.Text)) as string;
        }
    }
}
