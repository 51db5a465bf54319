/*
 * Builds the fixed 600 by 340 white panel that the splash window shows, with the product name in
 * large light type 100 units below its top. The splash's rolling messages appear lower down, at
 * the offset App gives.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Qualadex.Controls
{
    /// <summary>
    /// What the splash screen shows under its loading message: the product name.
    /// </summary>
    public class SplashScreenContent : UserControl
    {
        public SplashScreenContent()
        {
            this.Width = 600;
            this.Height = 340;
            this.Background = Brushes.White;

            this.Content = new TextBlock
            {
                Text = "Sketch",
                FontSize = 72,
                FontWeight = FontWeights.Light,
                Foreground = Brushes.Black,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 100, 0, 0),
            };
        }
    }
}
