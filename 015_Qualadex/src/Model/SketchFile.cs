using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using InputFramework.MultiUserControls.Ink;
using InterchangeFormat.Common;
using InterchangeFormat.Common.Utilities;
using InterchangeFormat.Sketch;
using Ionic.Zip;

namespace Qualadex.Model
{
    /// <summary>
    /// A .sketch file: a zip package with the document (document.xml, an InterchangeFormat.Sketch.SketchDocument
    /// made from the session model), a picture of the board (thumbnail.png, which the Explorer extension shows) and
    /// the local image files the document shows (images/, named there by their elements' Url).
    /// </summary>
    public static class SketchFile
    {
        public const string Extension = "sketch";
        public const string DocumentEntryName = "document.xml";
        public const string ThumbnailEntryName = "thumbnail.png";
        public const string ImagesFolderName = "images/";

        /// <summary>
        /// Writes the document, the PNG picture of the board and the local image files the document names to a
        /// .sketch package at path.
        /// </summary>
        public static void Save(string path, SketchDocument document, byte[] thumbnail)
        {
            using (var zip = new ZipFile())
            {
                foreach (ImageElement image in document.Content.Concat(document.BackgroundContent).OfType<ImageElement>())
                {
                    string file = ToLocalPath(image.Url);
                    if (File.Exists(file))
                    {
                        string entryName = ImagesFolderName + image.Guid.ToString("N") + Path.GetExtension(file);
                        zip.AddEntry(entryName, File.ReadAllBytes(file));
                        image.Url = entryName;
                    }
                }
                var stream = new MemoryStream();
                document.Save(stream);
                zip.AddEntry(DocumentEntryName, stream.ToArray());
                zip.AddEntry(ThumbnailEntryName, thumbnail);
                zip.Save(path);
            }
        }

        /// <summary>
        /// Reads the session model of a .sketch package. A file that is no zip (ZipException), a zip without
        /// the document (InvalidDataException) or a document that cannot be read (InvalidOperationException)
        /// is refused. The images the package holds are taken out into a folder of their own in the temp folder.
        /// </summary>
        public static SessionModel Load(string path)
        {
            using (ZipFile zip = ZipFile.Read(path))
            {
                if (!zip.ContainsEntry(DocumentEntryName))
                {
                    throw new InvalidDataException(string.Format("{0} is not a Sketch document.", Path.GetFileName(path)));
                }

                var document = new MemoryStream();
                zip[DocumentEntryName].Extract(document);
                document.Position = 0;
                SessionModel model = ToModel(SketchDocument.Load(document));
                string folder = Path.Combine(Path.GetTempPath(), "Qualadex", "Opened", Guid.NewGuid().ToString("N"));
                foreach (ImageModel image in model.WhiteboardModel.Content.Concat(model.WhiteboardModel.BackgroundContent).OfType<ImageModel>().Where(i => i.Url != null && zip.ContainsEntry(i.Url)))
                {
                    zip[image.Url].Extract(folder);
                    image.Url = Path.GetFullPath(Path.Combine(folder, image.Url));
                }
                return model;
            }
        }

        /// <summary>
        /// The file a local image's Url names; null for a remote address.
        /// </summary>
        private static string ToLocalPath(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsFile ? uri.LocalPath : null;
        }

        /// <summary>
        /// The stored form of the model; taken where the model is changed (the UI thread), so it can be written
        /// on another thread.
        /// </summary>
        public static SketchDocument ToDocument(SessionModel model)
        {
            var document = new SketchDocument
            {
                PageWidth = model.PageWidth,
                PageHeight = model.PageHeight,
                HorizontalPages = model.HorizontalPages,
                VerticalPages = model.VerticalPages,
                PageBackgroundUrl = model.PageBackgroundUrl,
                Pages = model.Pages.Select(p => new SketchPage { Row = p.Row, Column = p.Column }).ToList(),
                Content = model.WhiteboardModel.Content.Select(ToElement).ToList(),
                BackgroundContent = model.WhiteboardModel.BackgroundContent.Select(ToElement).ToList()
            };
            document.Strokes.Strokes = model.WhiteboardModel.Strokes.Select(s => new SerializableStroke
            {
                Id = s.Id,
                Points = s.Points.Select(p => new SerializableStrokePoint { X = p.X, Y = p.Y, Pressure = p.PressureFactor }).ToList(),
                Transformation = s.Transformation,
                Color = s.Color,
                Width = s.StrokeWidth
            }).ToList();
            return document;
        }

        private static SessionModel ToModel(SketchDocument document)
        {
            var model = new SessionModel
            {
                PageWidth = document.PageWidth,
                PageHeight = document.PageHeight,
                HorizontalPages = document.HorizontalPages,
                VerticalPages = document.VerticalPages,
                PageBackgroundUrl = document.PageBackgroundUrl
            };
            foreach (SketchPage page in document.Pages)
            {
                model.Pages.Add(new PageModel(page.Row, page.Column));
            }
            foreach (SerializableStroke stroke in document.Strokes.Strokes)
            {
                model.WhiteboardModel.Strokes.Add(new SimpleStrokeModel
                {
                    Id = stroke.Id,
                    Points = new ObservableCollection<SerializableStylusPoint>(stroke.Points.Select(p => new SerializableStylusPoint(p.X, p.Y, p.Pressure))),
                    Transformation = stroke.Transformation,
                    Color = stroke.Color,
                    StrokeWidth = stroke.Width
                });
            }
            AddContent(model.WhiteboardModel.Content, document.Content);
            AddContent(model.WhiteboardModel.BackgroundContent, document.BackgroundContent);
            return model;
        }

        private static AbstractElement ToElement(ContentModel content)
        {
            AbstractElement element;
            switch (content)
            {
                case ImageModel image:
                    element = new ImageElement { Url = image.Url };
                    break;
                case TextModel text:
                    element = new TextElement { Text = text.Text, FontSize = text.FontSize };
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(content), content.GetType().Name);
            }

            element.Guid = Guid.Parse(content.Id);
            element.Transformation = content.Transformation;
            element.Width = content.Width;
            element.Height = content.Height;
            return element;
        }

        private static void AddContent(ICollection<ContentModel> target, IEnumerable<AbstractElement> elements)
        {
            foreach (AbstractElement element in elements)
            {
                var image = element as ImageElement;
                var text = element as TextElement;
                ContentModel content = image != null
                    ? new ImageModel { Url = image.Url }
                    : new TextModel { Text = text.Text, FontSize = text.FontSize };
                content.Id = element.Guid.ToString("N");
                content.Transformation = element.Transformation;
                content.Width = element.Width;
                content.Height = element.Height;
                target.Add(content);
            }
        }
    }
}
