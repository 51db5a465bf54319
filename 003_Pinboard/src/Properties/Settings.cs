using System;
using System.IO;

namespace Pinboard.Properties
{
    /// <summary>
    /// The folder settings have no fixed default: left empty, they are filled with the user's folders when the
    /// settings are loaded.
    /// </summary>
    internal sealed partial class Settings
    {
        public Settings()
        {
            this.SettingsLoaded += (s, e) =>
            {
                if (string.IsNullOrEmpty(this.SaveLoadFolderPath))
                {
                    this.SaveLoadFolderPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "galrotix", "pinboard");
                }

                if (string.IsNullOrEmpty(this.SamplesFolderPath))
                {
                    this.SamplesFolderPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "galrotix", "pinboard", "Samples");
                }
            };
        }
    }
}
