using System.Windows;
using InputFramework;
using InputFramework.MultiUserControls;
using StrokeServiceProxyLib;
using InputFramework.MultiUserControls.Utilities;


namespace PenStateLibrary
{
    /// <summary>
    /// Interaction logic for PenPairingWindow.xaml
    /// </summary>
    public partial class PenPairingWindow 
    {
        /// <summary>
        /// Holds the one open pairing window; it is cleared on Closed so the next call builds a
        /// fresh window.
        /// </summary>
        private static PenPairingWindow _instance;

        private PenPairingWindow()
        {
            InitializeComponent();
            Loaded += PenPairingWindow_Loaded;
            // A closed WPF window cannot be shown again, so the reference must be dropped here.
            Closed += (sender, args) => _instance = null;
        }

        private InputFrameworkFacade InputDrivers { get; } = new InputFrameworkFacade();

        /// <summary>
        /// Shows the pen pairing window dialog. If an PenPairingWindow has already been opened, it will be activated instead, and the owner parameter ignored.
        /// </summary>
        /// <param name="owner">The owner of the window.</param>
        public static void ShowPairingWindow(Window owner = null)
        {
            if (_instance == null)
            {
                _instance = new PenPairingWindow();
            }

            // A null owner leaves any earlier owner in place rather than clearing it.
            if (owner != null)
            {
                _instance.Owner = owner;
            }

            _instance.Show();
            _instance.Activate();
        }

        /// <summary>
        /// Drivers are loaded on Loaded, once the window exists, and again each time a new instance
        /// is created.
        /// </summary>
        private void PenPairingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //Load input drivers.
            InputDrivers.LoadEvmetixDeviceDriver(this);
            InputDrivers.LoadPointerDeviceAndMouseDeviceDrivers(this);
        }

        private void PART_CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
