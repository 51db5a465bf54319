using System;
using System.IO;
using Ionic.Zip;
using Paper.DataAccess.DataAcessSerialization;
using Xunit;

namespace Tests.Paper
{
    /// <summary>
    /// Saving then loading a document (pages, groups, strokes) is not testable under Mono: the
    /// Paper data model holds PresentationCore types (colours, strokes), and the DAO reaches it as
    /// soon as it has a zip (a zip without data.bin fails there with a TypeLoadException). What
    /// runs before that runs here: a file that is no zip is refused by the zip reader.
    /// </summary>
    public class DocumentTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "paper-document-" + Guid.NewGuid().ToString("N") + ".zip");

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Fact]
        public void FileThatIsNoZipIsRefused()
        {
            File.WriteAllText(_file, "not a Paper document");

            Assert.ThrowsAny<ZipException>(() => new DocumentSerializationDao().LoadDocumentFromFile(_file));
        }
    }
}
