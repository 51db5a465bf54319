using System;
using System.Windows;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class ResourceDictionaryHelper
    {
        /// <summary>
        /// The resource dictionary of the application whose source file has that name (e.g.
        /// "Colors.xaml"), searched through the merged dictionaries at any depth; null when the
        /// application has none.
        /// </summary>
        public static ResourceDictionary FindResourceDictionaryByName(string name)
        {
            return Application.Current == null ? null : Find(Application.Current.Resources, name);
        }

        private static ResourceDictionary Find(ResourceDictionary dictionary, string name)
        {
            if (dictionary.Source != null)
            {
                string source = dictionary.Source.OriginalString;
                if (source.Equals(name, StringComparison.OrdinalIgnoreCase)
                    || source.EndsWith("/" + name, StringComparison.OrdinalIgnoreCase))
                {
                    return dictionary;
                }
            }

            foreach (ResourceDictionary merged in dictionary.MergedDictionaries)
            {
                ResourceDictionary found = Find(merged, name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
