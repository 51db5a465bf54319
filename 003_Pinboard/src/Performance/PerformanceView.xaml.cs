/*
 * A user control whose DataContext is a PerformanceBrainstorm; Show and Hide switch both its
 * visibility and whether measures are calculated. The measures are created in the constructor and
 * again on Loaded, and disposed on Unloaded. The _initialized flag links these steps, so Show and
 * Hide only write a trace line when creation failed or after an unload that has not yet been
 * followed by a load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using InputFramework.MultiUserControls.Ink;

namespace Pinboard.Performance
{
    /// <summary>
    /// Interaction logic for PerformanceView.xaml
    /// </summary>
    public partial class PerformanceView : UserControl
    {
        private bool _initialized;
        private PerformanceBrainstorm _performanceMeasures;

        public PerformanceView(InkInputManager manager, ViewModelManager _viewModelManager)
        {
            // Runs before InitializeComponent, so the DataContext is already set when the XAML
            // content is built.
            Initialize(manager, _viewModelManager);

            InitializeComponent();

            // Starts hidden, and Show makes it visible.
            Visibility = Visibility.Hidden;
            // Measures disposed on Unloaded are created again when the view is back in the tree.
            Loaded += (s, e) => Initialize(manager, _viewModelManager);
            Unloaded += OnUnloaded;
        }

        public PerformanceBrainstorm PerformanceMeasures
        {
            get { return _performanceMeasures; }
            // DataContext follows the measures, including null after unload, so bindings clear
            // with them.
            private set
            {
                _performanceMeasures = value; 
                DataContext = _performanceMeasures;
            }
        }

        public void Show()
        {
            if (!CheckInitialization())
            {
                return;
            }
            // Measures are calculated only while the view is shown.
            PerformanceMeasures.IsCalculatingPerformanceMeasures = true;
            Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            if (!CheckInitialization())
            {
                return;
            }
            PerformanceMeasures.IsCalculatingPerformanceMeasures = false;
            Visibility = Visibility.Hidden;
        }

        private void Initialize(InkInputManager manager, ViewModelManager _viewModelManager)
        {
            // Guard so that measures are created at most once until Unloaded disposes them.
            if (_initialized)
            {
                return;
            }
            // On failure _initialized stays false, so the next Loaded retries, and Show and Hide
            // return early until then.
            try
            {
                PerformanceMeasures = new PerformanceBrainstorm(manager, _viewModelManager, Undo.HistoryManager.Instance)
                {
                    IsCalculatingPerformanceMeasures = false,
                    UsedCores = 2
                };
                _initialized = true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Could not initialize performance measures. " + e.Message);
            }
        }

        private bool CheckInitialization()
        {
            if (_initialized)
            {
                return true;
            }
            System.Diagnostics.Trace.WriteLine("Performance measures not initialized.");
            return false;
        }

        /// <summary>
        /// The null check makes a repeated Unloaded harmless, and clearing the flag lets the next
        /// Loaded create a new instance.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (PerformanceMeasures != null)
            {
                PerformanceMeasures.Dispose();
                PerformanceMeasures = null;
                _initialized = false;
            }
        }

    }
}
