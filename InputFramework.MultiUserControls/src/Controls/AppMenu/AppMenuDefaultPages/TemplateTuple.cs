using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages
{
    /// <summary>
    /// A background template: its name and where its picture is (a pack URI into the app's resources, or a file).
    /// </summary>
    public class TemplateTuple
    {
        public TemplateTuple(string name, string path)
        {
            this.Name = name;
            this.Path = path;
        }

        public string Name { get; }

        public string Path { get; }

        public Uri Uri => new Uri(this.Path, UriKind.Absolute);

        /// <summary>
        /// The pictures the app carries as WPF resources under the folder (e.g. "resources/backgrounds/"), sorted
        /// by name; empty when there are none or no app assembly is known.
        /// </summary>
        public static List<TemplateTuple> ReadFromApplicationResources(string folder)
        {
            var templates = new List<TemplateTuple>();
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                return templates;
            }
            string prefix = folder.ToLowerInvariant();
            using (Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources"))
            {
                if (stream == null)
                {
                    return templates;
                }
                using (var reader = new ResourceReader(stream))
                {
                    foreach (DictionaryEntry entry in reader)
                    {
                        string key = ((string)entry.Key).ToLowerInvariant();
                        if (!key.StartsWith(prefix) || !IsPicture(key))
                        {
                            continue;
                        }
                        string name = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(System.IO.Path.GetFileNameWithoutExtension(key));
                        templates.Add(new TemplateTuple(name, "pack://application:,,,/" + key));
                    }
                }
            }
            return templates.OrderBy(template => template.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        internal static bool IsPicture(string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName).ToLowerInvariant();
            return extension == ".png" || extension == ".jpg" || extension == ".jpeg" || extension == ".bmp";
        }
    }
}
