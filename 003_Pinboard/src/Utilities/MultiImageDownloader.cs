/*
 * Copies images from URIs into a local directory and reports, through Completed, a map from each
 * source string to the stored file path. The synchronous path streams each response to disk in
 * turn and raises Completed once at the end. The asynchronous path creates a BitmapImage per
 * source, keeps a reverse map from image to source, and re-encodes each loaded image as JPEG or
 * PNG. It raises Completed when the shared counter gets back to zero. Both paths replace the two
 * dictionaries at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;

namespace Pinboard.Utilities
{
    public class MultiImageDownloader
    {
        public MultiImageDownloader()
        {
        }

        public delegate void CompletedEvent(object sender, DownloadedImagesEventArgs e);
        public event CompletedEvent Completed;

        /// <summary>
        /// Keyed by image instance, so the completion handlers can find the source of the image
        /// that raised the event.
        /// </summary>
        Dictionary<BitmapImage, string> _downloadedImages;
        Dictionary<string, string> _sourceMappingOfDownloadedImages;
        int _downloadCounter;

        string _directory;
        public string Directory
        {
            get { return _directory; }
            set
            {
                // File paths are built by appending a Guid name directly to this string, so it
                // must end with a path separator.
                _directory = value;
                if (!System.IO.Directory.Exists(_directory))
                    System.IO.Directory.CreateDirectory(_directory);
            }
        }

        #region Image Downloading

        public void DownloadSyncronous(List<string> sourceList)
        {
            _downloadedImages = new Dictionary<BitmapImage, string>();
            _sourceMappingOfDownloadedImages = new Dictionary<string, string>();

            foreach (string source in sourceList)
            {
                // Each download blocks until its file is written, and any failure propagates, so
                // Completed is not raised. Sources must be unique, because Add throws on a
                // repeated key.
                string path = SaveImage(source);
                _sourceMappingOfDownloadedImages.Add(source, path);
            }

            RaiseCompletedEvent(_sourceMappingOfDownloadedImages);
        }

        /// <summary>
        /// Each image is stored when its BitmapImage finishes loading; the counter goes down per
        /// started image and up per stored, failed or skipped one, and Completed is raised when it
        /// reaches zero.
        /// </summary>
        public void DownloadAsyncronous(List<string> sourceList)
        {
            _downloadedImages = new Dictionary<BitmapImage, string>();
            _sourceMappingOfDownloadedImages = new Dictionary<string, string>();

            _downloadCounter = 0;
            foreach (string source in sourceList)
            {
                // A remote image may still be loading after construction; SaveDroppedImage checks
                // that state later.
                Uri imgUri = new Uri(source);
                BitmapFrame dataStream = BitmapFrame.Create(imgUri);
                BitmapImage tmpImg = new BitmapImage(imgUri);
                _downloadedImages.Add(tmpImg, source);
                // Three sources leave the counter at -3, and it reaches zero only after each one
                // is stored, failed or skipped. With an empty list it stays at 0 and
                // CountFinishedImage is never called, so Completed is not raised.
                _downloadCounter--;
            }

            // Storing starts only after every image is registered, so an image that is already
            // loaded and counted at once cannot bring the counter to zero early.
            foreach (KeyValuePair<BitmapImage, string> pair in _downloadedImages)
                SaveDroppedImage(pair.Key, Path.GetExtension(pair.Value).ToLowerInvariant());
        }

        /// <summary>
        /// dowload an exicting Image from the internet
        /// </summary>
        /// <param name="path">the url-path to the file: i.e.: www.google.de/img/logo.jpg</param>
        private string SaveImage(string path)
        {
            WebRequest dataStream = WebRequest.CreateDefault(new Uri(path));
            // The response is copied in 4096-byte chunks into a Guid-named file that keeps the
            // URL's lower-cased extension.
            byte[] buffer = new byte[4096];

            Guid guid = Guid.NewGuid();
            string tmpPath = Directory + guid.ToString() + System.IO.Path.GetExtension(path).ToLowerInvariant();

            using (FileStream fs = new FileStream(tmpPath, FileMode.Create, FileAccess.Write))
            {
                using (WebResponse webResponse = dataStream.GetResponse())
                {
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        // read from stream
                        int bytesRead;
                        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                            fs.Write(buffer, 0, bytesRead);
                    }
                }
            }

            return tmpPath;
        }

        #endregion

        #region Save Images

        /// <summary>
        /// Stores the image as jpg or png into the directory once its download has completed.
        /// </summary>
        /// <param name="bitmapImage">the image to store</param>
        /// <param name="format">the lower-case file extension of the image source</param>
        private void SaveDroppedImage(BitmapImage bitmapImage, string format)
        {
            // Other extensions, such as .svg or an empty one, are counted as finished with no
            // mapping entry.
            if (format != ".jpg" && format != ".jpeg" && format != ".png" && format != ".gif" && format != ".bmp" && format != ".tif")
            {
                CountFinishedImage();
                return;
            }

            // A still-loading image is stored from its DownloadCompleted event, and a failed
            // download is counted but leaves no mapping entry. An image that has already loaded is
            // stored at once.
            if (bitmapImage.IsDownloading)
            {
                bitmapImage.DownloadFailed += (s, e) => CountFinishedImage();
                // JPEG sources stay JPEG, while .png, .gif, .bmp and .tif are all re-encoded as
                // PNG.
                if (format == ".jpg" || format == ".jpeg")
                    bitmapImage.DownloadCompleted += OnDownloadCompletedStoreJPG;
                else
                    bitmapImage.DownloadCompleted += OnDownloadCompletedStorePNG;
            }
            else
            {
                if (format == ".jpg" || format == ".jpeg")
                    OnDownloadCompletedStoreJPG(bitmapImage, new EventArgs());
                else
                    OnDownloadCompletedStorePNG(bitmapImage, new EventArgs());
            }
        }

        private void CountFinishedImage()
        {
            _downloadCounter++;

            // Checked after each increment, so Completed fires when the last outstanding image
            // finishes.
            if (_downloadCounter == 0)
                RaiseCompletedEvent(_sourceMappingOfDownloadedImages);
        }

        private void OnDownloadCompletedStorePNG(object sender, EventArgs e)
        {
            Guid guid = StorePNG(sender);
            BitmapImage tmpImg = (BitmapImage)sender;
            // Rebuilds the same file name StorePNG wrote, from the Guid it returned.
            _sourceMappingOfDownloadedImages.Add(_downloadedImages[tmpImg],Directory + guid.ToString() + ".png");
            CountFinishedImage();
        }

        private void OnDownloadCompletedStoreJPG(object sender, EventArgs e)
        {
            Guid guid = StoreJPG(sender);
            BitmapImage tmpImg = (BitmapImage)sender;
            _sourceMappingOfDownloadedImages.Add(_downloadedImages[tmpImg], Directory + guid.ToString() + ".jpg");
            CountFinishedImage();
        }

        private Guid StorePNG(object imageObject) //imageObject contains a BitmapImage
        {
            BitmapImage tempBitmap = (BitmapImage)imageObject;
            Guid guid = Guid.NewGuid();
            FileStream fileStream = new FileStream(Directory + guid.ToString() + ".png", FileMode.Create);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(tempBitmap));
            encoder.Save(fileStream);
            fileStream.Close();
            return guid;
        }

        private Guid StoreJPG(object imageObject) //imageObject contains a BitmapImage
        {
            BitmapImage tempBitmap = (BitmapImage)imageObject;
            Guid guid = Guid.NewGuid();
            FileStream fileStream = new FileStream(Directory + guid.ToString() + ".jpg", FileMode.Create);
            // Quality level 80 on the encoder's 1–100 scale.
            JpegBitmapEncoder encoder = new JpegBitmapEncoder { QualityLevel = 80 };
            encoder.Frames.Add(BitmapFrame.Create(tempBitmap));
            encoder.Save(fileStream);
            fileStream.Close();
            return guid;
        }
        #endregion

        #region Events

        private void RaiseCompletedEvent(Dictionary<string, string> sourceMapping)
        {
            DownloadedImagesEventArgs arguments = new DownloadedImagesEventArgs(sourceMapping);

            if (Completed != null)
                Completed(this, arguments);
        }

        #endregion

    }

    public class DownloadedImagesEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the same dictionary instance the downloader fills, not a copy.
        /// </summary>
        public Dictionary<string, string> SouceMapping { get; set; }

        public DownloadedImagesEventArgs(Dictionary<string, string> sourceMapping)
        {
            SouceMapping = sourceMapping;
        }
    }
}
