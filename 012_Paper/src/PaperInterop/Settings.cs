using System.Configuration;
using System.Windows;

namespace PaperInterop
{
    /// <summary>
    /// The settings of the Paper library, with the same defaults as the Paper program's settings
    /// of the same names: pen strokes are drawn PenThickness wide (fitted to curves if
    /// StrokeFitToCurve), and PaperBounds_Letter is the written area of a letter page in pen
    /// units.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return DefaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.5")]
        public double PenThickness
        {
            get { return (double)this["PenThickness"]; }
            set { this["PenThickness"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool StrokeFitToCurve
        {
            get { return (bool)this["StrokeFitToCurve"]; }
            set { this["StrokeFitToCurve"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("325,385,5853,7557")]
        public Rect PaperBounds_Letter
        {
            get { return (Rect)this["PaperBounds_Letter"]; }
            set { this["PaperBounds_Letter"] = value; }
        }
    }
}
