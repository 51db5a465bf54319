/*
 * Hosts the main Pinboard view. It exposes an application-mode string and a background image as
 * dependency properties, and keeps the most recently constructed view in a static property.
 * Toggling print mode swaps the background canvas between white and the "WallBackground" resource.
 * On construction, the wall view is registered with the view model manager when one exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pinboard.Localizable;

namespace Pinboard.View
{
    /// <summary>
    /// MainView of the Pinboard
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Registered with UIPropertyMetadata, so a view whose mode was never set reads "STANDARD".
        /// </summary>
        public static readonly DependencyProperty ApplicationModeProperty = 
            DependencyProperty.Register("ApplicationMode", typeof(string), 
                typeof(MainView), new UIPropertyMetadata("STANDARD"));

        private bool _printMode;

        public static readonly DependencyProperty BackgroundSourceProperty =
            DependencyProperty.Register(nameof(BackgroundSource), typeof(ImageSource), typeof(MainView), new PropertyMetadata(null));

        public static MainView Instance { get; set; }


        public string ApplicationMode
        {
            get => (string)GetValue(ApplicationModeProperty);
            set => SetValue(ApplicationModeProperty, value);
        }

        public ImageSource BackgroundSource
        {
            get => (ImageSource)GetValue(BackgroundSourceProperty);
            set => SetValue(BackgroundSourceProperty, value);
        }

        /// <summary>
        /// Setting false restores the brush through FindResource, which throws if "WallBackground"
        /// cannot be resolved; the getter only returns the stored flag.
        /// </summary>
        public bool PrintMode
        {
            set
            {
                _printMode = value;

                if (value)
                {
                    uxBackgroundCanvas.Background = Brushes.White;
                }
                else
                {
                    uxBackgroundCanvas.Background = (Brush)FindResource("WallBackground");
                }
            }
            get { return _printMode; }
        }

        public MainView()
        {
            InitializeComponent();
            // Each new MainView replaces the previous one here.
            Instance = this;

            // Without a manager, this constructor leaves the wall view unregistered.
            if (ViewModelManager.Instance != null)
            {
                ViewModelManager.Instance.RegisterOnActiveView(uxWallView);
            }
        }
    }
}
