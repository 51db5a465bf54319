/*
 * Code-behind for a user control with no logic beyond loading its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;
using MultiUserControls.Telemetry;


namespace Paper
{
    public partial class LogoOnPaper : UserControl
    {
        public LogoOnPaper()
        {
            InitializeComponent();
        }

    }

}
