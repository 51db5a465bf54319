/*
 * Holds the code-behind of the app menu's options page. Its only logic reacts to a change in the
 * language list box: while the page is visible, it shows an information message saying that a
 * restart is needed. The language change takes effect only after a restart.
 */
using System.Windows;
using System.Windows.Controls;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.AppMenu;
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.SystemInfo;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.Properties;
using System.Drawing.Printing;
using Licensing;
using PdfSharp.Drawing;
using Pinboard.AppMenu.Converters;
using Pinboard.C;
using Pinboard.C.Models;
using Pinboard.Controls;
using Telemetry;
using Localization;

namespace Pinboard.AppMenu
{
    /// <summary>
    /// Interaction logic for OptionsContent.xaml
    /// </summary>
    public partial class OptionsContent : AppMenuContentPage
    {
        public OptionsContent()
        {
            InitializeComponent();
        }

        private void OnListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The IsVisible check means selection changes made while the page is hidden show no
            // message.
            if (IsVisible)
                this.ShowInformationAsync(CommonTx.OptionsContent_ChangeLanguage_Title_An_application_restart_is_required,
                    CommonTx.OptionsContent_ChangeLanguage_Title_Restart_required);
        }
    }
}
