/*
 * Handles dropped image files and dragged image addresses. A drop is accepted when at least one
 * file in the list has a supported extension, and each supported file is then added as an image.
 * If the drag carries an "x-app-flow-brush" solid colour, every added image becomes a shape tinted
 * with the nearest scheme colour and is opened in edit mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using Pinboard.DataModel;
using Pinboard.Interop.Importer;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.Utilities.ColorScheme;
using Color = System.Windows.Media.Color;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using System.IO;

namespace Pinboard.Import {
    internal class ImageFileDropPasteHandler : IPasteHandler {
        /// <summary>
        /// Entries are lowercase with a leading dot, matching the lowercased output of
        /// Path.GetExtension.
        /// </summary>
        private static List<string> _supportedExtensions = new List<string>() {
            ".jpg",
            ".jpeg",
            ".jpe",
            ".bmp",
            ".tif",
            ".tiff",
            ".gif",
            ".png",
            ".wdp",
            ".svg",
            ".svgz"
        };

        public bool CanHandleObject(IDataObject dataObject) {
            return dataObject.GetDataPresent(DataFormats.FileDrop)
                && IsSupportedImageFormat(dataObject);
        }

        public async Task HandleObject(IDataObject data, IDroppedItem dropItem, Func<string, Task<bool>> confirm) {
            // The string form of the data serves two purposes: it is the source recorded for every
            // image, and it is the path used when there is no file list.
            var onlineFile = (string)data.GetData(typeof(string));

            // Check if an array of filenames was dropped or an array of strings was dropped (URLs)
            string[] files = (string[])data.GetData(DataFormats.FileDrop);

            // This is null when the format is absent or holds something other than a
            // SolidColorBrush, and in that case images are added unchanged.
            var background = data.GetDataPresent("x-app-flow-brush") ? (data.GetData("x-app-flow-brush") as SolidColorBrush)?.Color : null;

            // Unsupported files are skipped silently, so a mixed drop adds only its image files.
            async Task HandleFile(string imageUrl) {
                if (IsSupportedImageFormat(imageUrl)) {
                    // AddImage may return null, which skips the styling below.
                    var imageInk = await dropItem.AddImage(imageUrl, onlineFile ?? "");

                    if (imageInk != null && background.HasValue) {
                        imageInk.IsShape = true;
                        imageInk.ColorID = ColorStyle.GetClosestColorId(background.Value);
                        imageInk.EditMode = true;
                    }
                }
            }

            if (files != null) {
                foreach (string file in files) {
                    await HandleFile(file);
                }
            }
            else {
                await HandleFile(onlineFile);
            }
        }

        /// <summary>
        /// Returns true if any one dropped file is supported, not all of them.
        /// </summary>
        private bool IsSupportedImageFormat(IDataObject filedropobject) {
            string[] files = (filedropobject.GetData(DataFormats.FileDrop) as string[]);
            if (files != null) {
                foreach (string file in files)
                {
                    if (IsSupportedImageFormat(file)) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A null path makes ToLower throw, and the catch turns that into false, so a missing
        /// string source is rejected and not added.
        /// </summary>
        private bool IsSupportedImageFormat(string file) { //Check if filetype is allowed
            try {
                var fileext = Path.GetExtension(file).ToLower();
                return _supportedExtensions.Contains(fileext);
            }
            catch (Exception) {
                return false;
            }
        }
    }
}
