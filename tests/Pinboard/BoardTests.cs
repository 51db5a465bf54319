using System.Collections.Generic;
using System.IO;
using System.Text;
using Pinboard.DataModel;
using Xunit;

namespace Tests.Pinboard
{
    /// <summary>
    /// The board file (Session, in the container SessionArchive): what is refused and what is read.
    /// Under Mono a Session cannot be made (its Paper pages hold a PresentationCore colour) and its
    /// DataContract content cannot be written (DataContract reads Pinboard's assembly attributes, which name
    /// WPF types), so saving and opening a whole board is not tested here; the container Session reads and
    /// writes through is.
    /// </summary>
    public class BoardTests
    {
        [Fact]
        public void AFileThatIsNoZipIsRefused()
        {
            var text = new MemoryStream(Encoding.UTF8.GetBytes("a text file renamed to .pinboard"));

            Assert.Throws<InvalidDataException>(() => SessionArchive.Read(text, Session.DocumentEntryName));
        }

        [Fact]
        public void AZipWithoutTheBoardIsRefused()
        {
            // A Paper document is a zip with data.bin only.
            var paper = new MemoryStream();
            SessionArchive.Write(paper, new[] { Entry("data.bin", 1) });
            paper.Position = 0;

            Assert.Throws<InvalidDataException>(() => SessionArchive.Read(paper, Session.DocumentEntryName));
        }

        [Fact]
        public void TheBoardIsReadWhenPaperPagesFollowIt()
        {
            // ViewModelManager.Save(Stream) writes the Paper pages again after the board.
            var file = new MemoryStream();
            SessionArchive.Write(file, new[] { Entry(Session.DocumentEntryName, 1), Entry(Session.PaperEntryName, 2), Entry(Session.ThumbnailEntryName, 3) });
            SessionArchive.Write(file, new[] { Entry("data.bin", 4) });
            file.Position = 0;

            Dictionary<string, byte[]> entries = SessionArchive.Read(file, Session.DocumentEntryName);

            Assert.Equal(new[] { Session.DocumentEntryName, Session.PaperEntryName, Session.ThumbnailEntryName }, entries.Keys);
            Assert.Equal(new byte[] { 1, 1, 1 }, entries[Session.DocumentEntryName]);
            Assert.Equal(new byte[] { 2, 2, 2 }, entries[Session.PaperEntryName]);
        }

        private static KeyValuePair<string, byte[]> Entry(string name, byte value)
        {
            return new KeyValuePair<string, byte[]>(name, new[] { value, value, value });
        }
    }
}
