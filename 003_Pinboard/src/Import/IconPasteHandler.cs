/*
 * Pastes icons, emoji and shapes from the "Icon" data format as text items drawn in their own
 * fonts. Icons and shapes map a solid override foreground to the nearest colour-scheme id and use
 * -1 otherwise. Emoji are measured first so the item's maximum size fits the glyph plus the text
 * item's padding.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using AppMenuImportPage;
using InputFramework.MultiUserControls.Controls;
using Pinboard.Interop.Importer;

namespace Pinboard.Import {
    internal class IconPasteHandler : IPasteHandler {
        public bool CanHandleObject(IDataObject dataObject) {
            // Any ImportIconBase is accepted here, but HandleObject adds something only for
            // ImportIcon, ImportEmoji and ImportShape; any other subclass pastes nothing.
            return dataObject.GetData("Icon") is ImportIconBase;
        }

        public Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, Task<bool>> confirm) {
            object obj = dataObject.GetData("Icon");

            if (obj is ImportIcon importIcon) {
                // -1 stays when there is no solid override brush, such as a gradient or no brush
                // at all.
                var colorId = -1;
                if (importIcon.OverrideForeground is SolidColorBrush scb) {
                    colorId = Pinboard.Utilities.ColorScheme.ColorStyle.GetClosestColorId(scb.Color);
                }
                var textItem = dropItem.Add(
                    content: IconFont.ToUnicode(importIcon.Icon), ImportIcon.IconFontFamily, ImportIcon.FontSize);
                textItem.ColorID = colorId;
            }
            else if (obj is ImportEmoji importEmoji) {
                // The padding is added to the measured size, so a glyph 40 wide with 5 padding on
                // each side gets a maxWidth of 50.
                var size = EmojiFont.Measure(importEmoji.Emoji, ImportIcon.FontSize);
                size.Width += Pinboard.DataModel.TextItem.Padding.Left + Pinboard.DataModel.TextItem.Padding.Right;
                size.Height += Pinboard.DataModel.TextItem.Padding.Top + Pinboard.DataModel.TextItem.Padding.Bottom;
                dropItem.Add(
                    content: importEmoji.Emoji, ImportEmoji.IconFontFamily, ImportIcon.FontSize,
                    maxWidth: size.Width, maxHeight: size.Height);
            }
            else if (obj is ImportShape importShape) {
                var colorId = -1;
                if (importShape.OverrideForeground is SolidColorBrush scb) {
                    colorId = Pinboard.Utilities.ColorScheme.ColorStyle.GetClosestColorId(scb.Color);
                }
                var shapeTextItem = dropItem.Add(
                    content: ShapeFont.ToUnicode(importShape.Shape), ImportShape.ShapeFontFamily,
                    ImportShape.FontSize);
                shapeTextItem.ColorID = colorId;
                // Shape items are fixed at scale factor 1.
                shapeTextItem.ScaleFactor = 1;
            }

            return Task.CompletedTask;
        }
    }
}
