using System.Collections.Generic;
using System.IO;
using Ionic.Zip;

namespace Pinboard.DataModel
{
    /// <summary>
    /// The container of a board file (Session): a zip of named entries. It is read from the start of the
    /// stream to the zip's end, so what follows the zip is not read (ViewModelManager.Save(Stream) writes a
    /// second copy of the Paper pages after it). A stream that holds no zip with the document entry is no
    /// board: InvalidDataException.
    /// </summary>
    public static class SessionArchive
    {
        public static void Write(Stream stream, IEnumerable<KeyValuePair<string, byte[]>> entries)
        {
            using (var zip = new ZipFile())
            {
                foreach (KeyValuePair<string, byte[]> entry in entries)
                {
                    zip.AddEntry(entry.Key, entry.Value);
                }
                zip.Save(stream);
            }
        }

        public static Dictionary<string, byte[]> Read(Stream stream, string documentEntryName)
        {
            var entries = new Dictionary<string, byte[]>();
            try
            {
                using (var zip = new ZipInputStream(stream, true))
                {
                    ZipEntry entry;
                    while ((entry = zip.GetNextEntry()) != null)
                    {
                        var content = new MemoryStream();
                        zip.CopyTo(content);
                        entries[entry.FileName] = content.ToArray();
                    }
                }
            }
            catch (ZipException e)
            {
                throw new InvalidDataException("The file is no Pinboard document.", e);
            }

            if (!entries.ContainsKey(documentEntryName))
            {
                throw new InvalidDataException("The file is no Pinboard document.");
            }
            return entries;
        }
    }
}
