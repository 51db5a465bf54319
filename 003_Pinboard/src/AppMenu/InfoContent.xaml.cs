/*
 * Shows the app menu's info page, bound to the ViewModelManager singleton through the
 * SessionViewModel dependency property. An expander switches the page between two states: the full
 * project info panel, or a shortened panel with the template selector shown and activated. Every
 * activation reopens the project info and raises all property changes. From here the user can
 * select the current file in Explorer, quick-save, or reset the canvas background with an empty
 * parameter.
 */
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.C.Models;
using System;
using System.Diagnostics;
using System.Windows;

namespace Pinboard.AppMenu
{
    /// <summary>
    /// Interaction logic for InfoContent.xaml
    /// </summary>
    public partial class InfoContent : AppMenuContentPage
    {
        public static readonly DependencyProperty SessionViewModelProperty =
            DependencyProperty.Register("SessionViewModel", typeof(ViewModelManager), typeof(InfoContent), new UIPropertyMetadata(null, OnSessionViewModelChanged));

        public ViewModelManager SessionViewModel
        {
            get { return (ViewModelManager)GetValue(SessionViewModelProperty); }
            set { SetValue(SessionViewModelProperty, value); }
        }

        /// <summary>
        /// Runs on every change of SessionViewModel, including the assignment in the constructor,
        /// so DataContext always follows this property.
        /// </summary>
        private static void OnSessionViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InfoContent infoContent = (InfoContent)d;
            infoContent.DataContext = infoContent.SessionViewModel;
        }

        public TemplateSelectorContent TemplateSelectorContent
        {
            get { return uxTemplateSelector; }
        }

        public InfoContent()
        {
            InitializeComponent();
            SessionViewModel = ViewModelManager.Instance;

            uxProjectInfoExpander.IsExpandedChanged += OnIsExpandedChanged;
        }

        #region Overrides

        public override void OnActivate()
        {
            SessionViewModel.RaiseAllPropertiesChanged();

            // Setting IsExpanded to true raises no change when it is already true, so the handler
            // is called directly to make the layout match.
            uxProjectInfoExpander.IsExpanded = true; OnIsExpandedChanged(this, EventArgs.Empty);
        }

        public override void OnDeactivate()
        {
            uxTemplateSelector.OnDeactivate();
        }

        #endregion

        private void OnLocationCompleted(object sender, RoutedEventArgs e)
        {
            // combine the arguments together
            // it doesn't matter if there is a space after ','
            string argument = string.Format("/Select, \"{0}\"", SessionViewModel.FileName);

            Process.Start("Explorer.exe", argument);
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            CommandHelper.ExecuteCommand(ViewModelManager.Instance.QuickSave, new CommandParameterObject(), this);
        }

        #region Expander

        private void OnIsExpandedChanged(object sender, EventArgs e)
        {
            if (uxProjectInfoExpander.IsExpanded)
            {
                // NaN lets the panel size itself to its content while the template selector is
                // hidden and deactivated.
                uxProjectInfoPanel.Height = double.NaN;
                uxTemplateSelector.Visibility = Visibility.Collapsed;
                uxTemplateSelector.OnDeactivate();
            }
            else
            {
                // A collapsed expander shrinks the panel to the "WizardExpanderHeight" resource
                // height, which makes room for the template selector.
                uxProjectInfoPanel.Height = (double)Application.Current.Resources["WizardExpanderHeight"];
                uxTemplateSelector.Visibility = Visibility.Visible;
                uxTemplateSelector.OnActivate();
            }
        }

        #endregion    

        private void OnSelectTemplateClicked(object sender, RoutedEventArgs e)
        {
            // Collapsing the expander raises IsExpandedChanged, and that handler shows and
            // activates the template selector.
            uxProjectInfoExpander.IsExpanded = false;
        }

        private void OnDeleteTemplateClicked(object sender, RoutedEventArgs e)
        {
            CommandHelper.ExecuteCommand(ViewModelManager.Instance.ChangeCanvasBackground, new CommandParameterObject(), this);
        }
    }
}
