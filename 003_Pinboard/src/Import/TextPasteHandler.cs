/*
 * Accepts non-blank text in the ANSI or Unicode text format and passes it unchanged to the drop
 * target.
 */
using Pinboard.Interop.Importer;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Pinboard.Import
{
    /// <summary>
    /// Convert plain text dragged from somewhere into a text element.
    /// </summary>
    class TextPasteHandler : IPasteHandler
    {
        /// <summary>
        /// Either format is enough. Null, empty or whitespace-only text is declined, and a payload
        /// that is not a string counts as null.
        /// </summary>
        public bool CanHandleObject(IDataObject dataObject)
        {
            if (dataObject.GetDataPresent(DataFormats.Text) && !string.IsNullOrWhiteSpace(dataObject.GetData(DataFormats.Text) as string))
            {
                return true;
            }

            if (dataObject.GetDataPresent(DataFormats.UnicodeText) && !string.IsNullOrWhiteSpace(dataObject.GetData(DataFormats.UnicodeText) as string))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The Text format takes precedence: when it is present, UnicodeText is not read, and blank
        /// text adds nothing.
        /// </summary>
        public Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, Task<bool>> confirm)
        {
            if (dataObject.GetDataPresent(DataFormats.Text))
            {
                var text = dataObject.GetData(DataFormats.Text) as string;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    dropItem.Add(text);
                }
            }
            else if (dataObject.GetDataPresent(DataFormats.UnicodeText))
            {
                var text = dataObject.GetData(DataFormats.UnicodeText) as string;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    dropItem.Add(text);
                }
            }
            // No asynchronous work is done, so a completed task is returned.
            return Task.CompletedTask;
        }
    }
}
