/*
 * Chooses the splash image before the XAML loads. A bundled resource is the default, and it is
 * replaced by the first matching PNG in a folder under local application data; when such a file is
 * found, the extra splash content is flagged hidden.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;

namespace Pinboard
{
    /// <summary>
    /// Interaction logic for SplashScreenContent.xaml
    /// </summary>
    public partial class SplashScreenContent : UserControl
    {
        public SplashScreenContent()
        {
            SplashScreenPath = "pack://application:,,,/Resources/Splash_Brainstorm.png";
            HideSplashContent = false;

            // Only IOException is caught, so a missing folder (DirectoryNotFoundException) leaves
            // the defaults in place.
            try
            {
                if (Directory
                    .GetFiles(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "jalnezo", "splash"), "*flow*.png")
                    .FirstOrDefault()
                    is string firstSplashFile)
                {
                    SplashScreenPath = firstSplashFile;

                    HideSplashContent = true;
                }
            }
            catch (System.IO.IOException)
            {
                // Ignore
            }

            // Called after the path and flag are chosen, so initialization sees their final
            // values.
            InitializeComponent();
        }

        #region properties

        public string SplashScreenPath { get; set; }
        public bool HideSplashContent { get; set; }

        #endregion
    }
}
