using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using FlowInterop;

namespace Pinboard.DataModel
{
    /// <summary>
    /// A text note: its text in a font family and size. A note made without a size (width or height
    /// not above 0) takes the size of its text, with Padding around it.
    /// </summary>
    [DataContract(IsReference = true)]
    public class TextItem : ContentSourceItem
    {
        public const string DefaultFontFamily = "Segoe UI";

        public const double DefaultFontSize = 24;

        private string _text;
        private string _fontFamily;
        private double _fontSize;

        public TextItem(string text)
            : this(text, DefaultFontFamily, DefaultFontSize, -1, -1, null, 0)
        {
        }

        /// <summary>
        /// A note of the given width; the text wraps and the height follows it.
        /// </summary>
        public TextItem(string text, double width)
            : this(text, DefaultFontFamily, DefaultFontSize, width, -1, null, 0)
        {
        }

        public TextItem(string text, string fontFamily, double fontSize)
            : this(text, fontFamily, fontSize, -1, -1, null, 0)
        {
        }

        public TextItem(string text, string fontFamily, double fontSize, double width, double height)
            : this(text, fontFamily, fontSize, width, height, null, 0)
        {
        }

        public TextItem(string text, string fontFamily, double fontSize, double width, double height, string source, double rotation)
        {
            _text = text ?? "";
            _fontFamily = fontFamily ?? DefaultFontFamily;
            _fontSize = fontSize > 0 ? fontSize : DefaultFontSize;
            Source = source;
            Rotation = rotation;
            Width = width;
            Height = height;
            if (!(width > 0) || !(height > 0))
            {
                UpdateSize();
            }
        }

        /// <summary>
        /// Space between the note's border and its text.
        /// </summary>
        public static Thickness Padding => new Thickness(10);

        [DataMember]
        public string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value); }
        }

        [DataMember]
        public string FontFamily
        {
            get { return _fontFamily; }
            set
            {
                if (SetProperty(ref _fontFamily, value))
                {
                    OnPropertyChanged(nameof(ViewFontFamily));
                }
            }
        }

        [DataMember]
        public double FontSize
        {
            get { return _fontSize; }
            set { SetProperty(ref _fontSize, value); }
        }

        /// <summary>
        /// The font family to show the text in.
        /// </summary>
        public FontFamily ViewFontFamily => new FontFamily(FontFamily);

        /// <summary>
        /// Whether the text can be edited: not for emoji and the app's icon glyphs (a galrotix icon font).
        /// </summary>
        public bool CanBeEdited => !IsEmoji && (FontFamily == null || FontFamily.IndexOf("galrotix", StringComparison.OrdinalIgnoreCase) < 0);

        /// <summary>
        /// Whether the note shows an emoji (its font is an emoji font).
        /// </summary>
        public bool IsEmoji => FontFamily != null && FontFamily.IndexOf("emoji", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Sizes the note to its text: a note with a width keeps it and wraps the text, one without
        /// takes the width of its longest line.
        /// </summary>
        public void UpdateSize()
        {
            var text = new FormattedText(string.IsNullOrEmpty(Text) ? " " : Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily), FontSize, Brushes.Black, 1.0);
            double horizontalPadding = Padding.Left + Padding.Right;
            if (Width > horizontalPadding)
            {
                text.MaxTextWidth = Width - horizontalPadding;
            }
            else
            {
                Width = Math.Ceiling(text.WidthIncludingTrailingWhitespace) + horizontalPadding;
            }
            Height = Math.Ceiling(text.Height) + Padding.Top + Padding.Bottom;
        }

        public override void Update(FlowContentItemDefinition definition, Func<Guid, ContentItem> findItem)
        {
            base.Update(definition, findItem);
            Text = definition.Text;
            FontFamily = definition.FontFamily;
            FontSize = definition.FontSize;
        }

        protected override FlowContentItemDefinition CreateDefinition()
        {
            return new FlowContentItemDefinition { ItemType = FlowContentItemDefinition.TextType };
        }

        protected override void WriteDefinition(FlowContentItemDefinition definition)
        {
            base.WriteDefinition(definition);
            definition.Text = Text;
            definition.FontFamily = FontFamily;
            definition.FontSize = FontSize;
        }
    }
}
