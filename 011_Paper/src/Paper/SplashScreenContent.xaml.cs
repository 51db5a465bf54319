using Paper.Models;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Paper
{
    public partial class SplashScreenContent : UserControl
    {
        public SplashScreenContent()
        {								// Default path to splash screen image. 
            SplashScreenPath = "pack://application:,,,/Resources/Splash_Write.png";
            HideSplashContent = false;
            try
            {
                // Takes the first *paper*.png file returned from
                // CommonApplicationData\jalnezo\splash and hides the default splash content. A
                // missing folder throws DirectoryNotFoundException, an IOException, so the default
                // image is kept.
                var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "jalnezo", "splash");
                var splashFile = Directory.GetFiles(path, "*paper*.png", SearchOption.TopDirectoryOnly);
                var pickFile = splashFile.FirstOrDefault();
                if (pickFile != null)
                {
                    SplashScreenPath = pickFile;
                    HideSplashContent = true;
                }
            }
            catch (IOException)
            {
                // Use default 
            }

            InitializeComponent();

        }

        #region Public Properties


        public string SplashScreenPath { get; set; }

        public bool HideSplashContent { get; set; }


        #endregion
    }
}
