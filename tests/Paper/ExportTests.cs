using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Gif.Components;
using Paper.Utilities;
using Xunit;

namespace Tests.Paper
{
    /// <summary>
    /// The page exporters render with WPF (PresentationCore), which Mono cannot load: their output
    /// is followed through the code only. What runs here: the GIF encoder the GIF export writes
    /// its frames with, the OneNote export against the OneNote stand-in, the exporters' file names.
    /// </summary>
    public class ExportTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "paper-export-tests-" + Guid.NewGuid().ToString("N"));

        public ExportTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The Windows separators of the file-name rules put files beside the folder under Mono.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(_folder), Path.GetFileName(_folder) + "*"))
            {
                File.Delete(file);
            }
            Directory.Delete(_folder, true);
        }

        // GifExporter: frames read back from its PNGs, a long last frame, looping for ever, into
        // the export stream, a memory stream as well as a file.
        [Fact]
        public void GifOfThePageFramesIsReadBackFrameByFrame()
        {
            var stream = new MemoryStream();
            var encoder = new AnimatedGifEncoder();
            encoder.Start(stream);
            encoder.SetDelay(500);
            encoder.SetRepeat(0);
            using (Bitmap empty = Page(Color.White, null))
            using (Bitmap written = Page(Color.White, Color.Navy))
            {
                encoder.AddFrame(empty);
                encoder.SetDelay(3000);
                encoder.AddFrame(written);
            }
            encoder.Finish();

            stream.Position = 0;
            using (var gif = Image.FromStream(stream))
            using (var frame = new Bitmap(gif.Width, gif.Height))
            {
                Assert.Equal(ImageFormat.Gif.Guid, gif.RawFormat.Guid);
                Assert.Equal(new Size(60, 80), gif.Size);
                Assert.Equal(2, gif.GetFrameCount(FrameDimension.Time));

                gif.SelectActiveFrame(FrameDimension.Time, 1);
                using (var g = Graphics.FromImage(frame))
                {
                    g.DrawImage(gif, 0, 0);
                }
                AssertNear(Color.Navy, frame.GetPixel(30, 40));
                AssertNear(Color.White, frame.GetPixel(2, 2));
            }
        }

        // A rendered page has more colours than a GIF frame holds and more pixel runs than the
        // LZW table: the frame keeps its picture through the nearest colours and table restarts.
        [Fact]
        public void FrameWithManyColoursKeepsItsPicture()
        {
            var stream = new MemoryStream();
            var encoder = new AnimatedGifEncoder();
            encoder.Start(stream);
            using (var bitmap = new Bitmap(256, 256))
            {
                for (int x = 0; x < 256; x++)
                {
                    for (int y = 0; y < 256; y++)
                    {
                        bitmap.SetPixel(x, y, Color.FromArgb(x, y, (x * y) & 255));
                    }
                }
                encoder.AddFrame(bitmap);
            }
            encoder.Finish();

            stream.Position = 0;
            using (var gif = new Bitmap(stream))
            {
                AssertNear(Color.FromArgb(200, 40, (200 * 40) & 255), gif.GetPixel(200, 40), 48);
                AssertNear(Color.FromArgb(10, 250, (10 * 250) & 255), gif.GetPixel(10, 250), 48);
            }
        }

        // The section is created at notebook\name.one, and searched there: a second
        // export finds it instead of creating another.
        [Fact]
        public void OneNoteExportFindsTheSectionItCreated()
        {
            var utility = new OneNoteExportUtility();
            string notebook = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "galrotix Paper " + Guid.NewGuid().ToString("N"));

            string notebookId = Call<string>(utility, "FindOrCreateNotebook", notebook);
            string sectionId = Call<string>(utility, "FindOrCreateSection", "Meeting", notebook);

            Assert.NotNull(sectionId);
            Assert.Equal(notebookId, Call<string>(utility, "FindOrCreateNotebook", notebook));
            Assert.Equal(sectionId, Call<string>(new OneNoteExportUtility(), "FindOrCreateSection", "Meeting", notebook));
            Assert.NotEqual(sectionId, Call<string>(utility, "FindOrCreateSection", "Notes", notebook));
        }

        // The PNG export keeps an existing file and numbers the new one from the original name:
        // a.png, a_1.png, a_2.png. (Its separator is Windows' backslash, so under Mono the numbered
        // names lie beside the folder, named "folder\a_1.png".)
        [Fact]
        public void PngExportNumbersANameThatIsTakenFromTheOriginalName()
        {
            string original = Path.Combine(_folder, "a.png");
            File.WriteAllText(original, "");
            Assert.Equal(_folder + "\\a_1.png", ValidPngName(original));

            File.WriteAllText(_folder + "\\a_1.png", "");
            Assert.Equal(_folder + "\\a_2.png", ValidPngName(original));
            Assert.Equal(Path.Combine(_folder, "b.png"), ValidPngName(Path.Combine(_folder, "b.png")));
        }

        private static string ValidPngName(string filename)
        {
            return (string)typeof(PngExportUtility).GetMethod("GetValidFilename", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { filename });
        }

        private static T Call<T>(object target, string method, params object[] args)
        {
            return (T)target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        private static Bitmap Page(Color paper, Color? ink)
        {
            var bitmap = new Bitmap(60, 80);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(paper);
                if (ink.HasValue)
                {
                    using (var brush = new SolidBrush(ink.Value))
                    {
                        g.FillRectangle(brush, 20, 30, 20, 20);
                    }
                }
            }
            return bitmap;
        }

        private static void AssertNear(Color expected, Color actual, int tolerance = 8)
        {
            Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance && Math.Abs(expected.B - actual.B) <= tolerance,
                "expected " + expected + ", was " + actual);
        }
    }
}
