using System.Globalization;

namespace Localization
{
    /// <summary>
    /// A language the options page offers: a culture the application has texts for, or (Name empty) the
    /// system's language.
    /// </summary>
    public class CultureEntry
    {
        public CultureEntry(string name, string displayName)
        {
            this.Name = name ?? string.Empty;
            this.DisplayName = displayName;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public bool IsAutoDetect => this.Name.Length == 0;

        public CultureInfo Culture => this.IsAutoDetect ? null : CultureInfo.GetCultureInfo(this.Name);

        public override bool Equals(object obj)
        {
            return obj is CultureEntry other && other.Name == this.Name;
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            return this.DisplayName;
        }
    }
}
