using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PdfSharp.Fonts;

namespace Pinboard.Export.PDF
{
    /// <summary>
    /// The fonts of the PDF export. PDFsharp 6 (the build served here) has no private font
    /// collection and no fonts of its own: this resolver takes the place of the WPF build's
    /// XPrivateFontCollection. Fonts added with Add come from the application's resources (the
    /// icon, emoji and handwriting fonts); any other family is taken from the fonts WPF knows.
    /// </summary>
    public class PdfFontResolver : IFontResolver
    {
        public static readonly PdfFontResolver Global = new PdfFontResolver();

        private readonly Dictionary<string, List<GlyphTypeface>> _privateFamilies = new Dictionary<string, List<GlyphTypeface>>(StringComparer.OrdinalIgnoreCase);

        private PdfFontResolver()
        {
            GlobalFontSettings.FontResolver = this;
        }

        /// <summary>
        /// Adds the faces of a font family in the resources, named as WPF names them
        /// ("/Assembly;component/Folder/#Family"), relative to baseUri.
        /// </summary>
        public void Add(Uri baseUri, string fontFamily)
        {
            int hash = fontFamily.IndexOf('#');
            string familyName = fontFamily.Substring(hash + 1);
            var folder = new Uri(baseUri, fontFamily.Substring(0, hash));
            var faces = new List<GlyphTypeface>();
            foreach (Typeface typeface in Fonts.GetTypefaces(folder))
            {
                GlyphTypeface glyphTypeface;
                if (typeface.TryGetGlyphTypeface(out glyphTypeface) && glyphTypeface.FamilyNames.Values.Contains(familyName, StringComparer.OrdinalIgnoreCase))
                {
                    faces.Add(glyphTypeface);
                }
            }
            if (faces.Count == 0)
            {
                throw new ArgumentException("No font of the family " + familyName + " in " + folder);
            }
            _privateFamilies[familyName] = faces;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            GlyphTypeface face = FindFace(familyName, isBold, isItalic);
            if (face == null)
            {
                return null;
            }
            // The face is known by its family and style; GetFont reads it again from that name.
            return new FontResolverInfo(familyName + "|" + isBold + "|" + isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            string[] parts = faceName.Split('|');
            GlyphTypeface face = FindFace(parts[0], bool.Parse(parts[1]), bool.Parse(parts[2]));
            using (Stream stream = face.GetFontStream())
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        private GlyphTypeface FindFace(string familyName, bool isBold, bool isItalic)
        {
            List<GlyphTypeface> faces;
            if (_privateFamilies.TryGetValue(familyName, out faces))
            {
                return faces.FirstOrDefault(f => (f.Weight >= FontWeights.Bold) == isBold && (f.Style != FontStyles.Normal) == isItalic) ?? faces[0];
            }
            var typeface = new Typeface(new FontFamily(familyName), isItalic ? FontStyles.Italic : FontStyles.Normal, isBold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
            GlyphTypeface glyphTypeface;
            return typeface.TryGetGlyphTypeface(out glyphTypeface) ? glyphTypeface : null;
        }
    }
}
