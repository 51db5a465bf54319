/*
 * Stores a document model as a zip archive that holds one protobuf-serialized entry, data.bin, and
 * reads it back. Saving to a file path or to a caller's stream both end in one shared zip-writing
 * step. Loading likewise ends in one zip-reading step: it deserializes the entry, retries with an
 * older type model if that fails, and then gives each page that no group lists its own new group.
 * Each save and load builds its protobuf type model afresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using Paper.DataModel;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Paper.DataAccess.DataAcessSerialization
{
    public class DocumentSerializationDao : IDocumentDao
    {
        public void SaveDocument(DocumentDataModel model, Stream stream = null)
        {
            // With no stream, the model's own Filename decides where the archive is written.
            if (stream == null)
            {
                Save(model.Filename, model);
                return;
            }
            Save(stream, model);
        }

        public DocumentDataModel LoadDocumentFromFile(string fileName)
        {
            return Load(fileName);
        }
        public DocumentDataModel LoadDocumentFromStream(Stream stream)
        {
            return Load(stream);
        }
        /// <summary>
        /// Only file and stream loading are supported here, so loading by id always throws.
        /// </summary>
        public DocumentDataModel LoadDocument(Guid id)
        {
            throw new NotSupportedException();
        }

        private void Save(string filename, DocumentDataModel model)
        {
            // We need to save to a temporary file first because some file systems
            // do not allow someone to save into a zip derived format without having
            // directory write permissions
            var tempFile = PersistenceBase.TemporaryFileHelper.GetTempFileName("", "");

            using (var fs = new FileStream(tempFile, FileMode.Create))
            using (var zipFile = new ZipFile())
            {
                // Save session file
                Save(zipFile, model);
                zipFile.Save(fs); // Flushes the internal stream
            }
            // The copy overwrites any existing file at filename. If Copy throws, the Delete is
            // skipped and the temporary file stays behind.
            File.Copy(tempFile, filename, true);
            File.Delete(tempFile);
        }

        private void Save(Stream stream, DocumentDataModel model)
        {
            using (var zipFile = new ZipFile())
            {
                // Save session file
                Save(zipFile, model);

                // Save the notebook into the stream
                zipFile.Save(stream);
            }
        }

        private void Save(ZipFile zipFile, DocumentDataModel model)
        {
            // We registered it through attributes at class level
            TypeModel serializationModel = GetSerializationModel();
            var memStream = new MemoryStream();
            serializationModel.Serialize(memStream, model);
            // The whole serialized model is buffered in memory and stored as a single entry. Load
            // reads back this exact entry name.
            zipFile.AddEntry("data.bin", memStream.ToArray());

            memStream.Close();
        }

        private DocumentDataModel Load(string filename)
        {
            using (ZipFile zipFile = ZipFile.Read(filename))
            {
                var model = Load(zipFile);
                // The path it was read from replaces the file name stored in the document, which
                // may name where the file was before it was copied or moved.
                model.Filename = filename;

                return model;
            }
        }

        private DocumentDataModel Load(Stream stream)
        {
            using (ZipFile zipFile = ZipFile.Read(stream))
            {
                return Load(zipFile);
            }
        }

        private DocumentDataModel Load(ZipFile zipFile)
        {

            // We registered it through attributes at class level
            var memStream = new MemoryStream();
            zipFile["data.bin"].Extract(memStream);
            // Extract leaves the position at the end of the written data, so it is rewound before
            // deserializing.
            memStream.Seek(0, SeekOrigin.Begin);


            TypeModel serializationModel = GetSerializationModel();

            DocumentDataModel model = null;
            try
            {
                // Any exception from the current model triggers a second attempt from position 0
                // with the older layout. If that attempt also fails, its exception propagates to
                // the caller.
                model = (DocumentDataModel)serializationModel.Deserialize(memStream, null, typeof(DocumentDataModel));
            }
            catch (System.Exception) // Backwards compatibility with v1.4.2 
            {
                memStream.Position = 0;
                model = (DocumentDataModel)GetV14SerializationModel().Deserialize(memStream, null, typeof(DocumentDataModel));
            }

            // create GroupDataModel if it doesn't exist. for backward compatibility.
            var pageAddressNumberPairs = new List<PageAddressNumberPair>();
            // Gather every page pair already listed by some group.
            foreach (GroupDataModel groupDataModel in model.Groups)
            {
                foreach (PageAddressNumberPair pair in groupDataModel.PageNumbers)
                {
                    pageAddressNumberPairs.Add(pair);
                }
            }
            foreach (PageDataModel pageDataModel in model.Pages)
            {
                PageAddressNumberPair pair = new PageAddressNumberPair(
                    pageDataModel.PageAddress, pageDataModel.PageNumber);
                // Contains uses the pair type's Equals. For example, a page with address A and
                // number 3 that no group lists gets a new white, unlabeled group holding just that
                // pair. New groups are not added to pageAddressNumberPairs, so each unlisted page
                // gets its own group.
                if (!pageAddressNumberPairs.Contains(pair))
                {
                    GroupDataModel groupDataModel = new GroupDataModel
                    {
                        Label = "",
                        Color = "#ffffff"
                    };
                    groupDataModel.PageNumbers.Add(pair);
                    model.Groups.Add(groupDataModel);
                }

            }

            memStream.Close();
            return model;
        }

        private static RuntimeTypeModel GetSerializationModel()
        {
            RuntimeTypeModel model = TypeModel.Create();

            // Passing true applies the type's attribute-declared members. Point and Color are
            // instead mapped member by member to fixed field numbers.
            model.Add(typeof(DocumentDataModel), true);

            model.Add(typeof(System.Windows.Point), false)
                .Add(1, "X")
                .Add(2, "Y");

            model.Add(typeof(System.Windows.Media.Color), false)
                .Add(1, "A")
                .Add(2, "R")
                .Add(3, "G")
                .Add(4, "B");
            return model;
        }

        // For backwards compatibility with v1.4.2
        private static RuntimeTypeModel GetV14SerializationModel()
        {
            RuntimeTypeModel model = TypeModel.Create();

            // The older layout named the root type SessionDataModel. It maps PageDataModel's
            // private fields explicitly, with their default values, and leaves field numbers 3 and
            // 5 unmapped. Unlike the current model, it maps no Color.
            model.Add(typeof(DocumentDataModel), true).Name = "SessionDataModel";

            model.Add(typeof(PageDataModel), false)
                .Add(1, "_pageAddress")
                .Add(2, "_pageNumber", 0)
                .Add(4, "ISFStrokes")
                .Add(6, "_orientation", 0)
                .Add(7, "_width", 0)
                .Add(8, "_height", 0)
                .Add(9, "_isHidden", false);

            model.Add(typeof(GroupDataModel), true);
            model.Add(typeof(PageAddressNumberPair), true);

            model.Add(typeof(System.Windows.Point), false)
                .Add(1, "X")
                .Add(2, "Y");

            return model;
        }
    }
}
