/*
 * Keeps at most one child expander open in a vertical stack. Standard WPF expanders are caught
 * through the routed Expanded event bubbling up to the panel. WizardExpander children are caught
 * through their own IsExpandedChanged event. Either path ends in CloseOthers, which collapses
 * every direct child except the one that opened.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// A column of expanders of which at most one is open: opening one closes the others.
    /// </summary>
    public class ExpanderPanel : StackPanel
    {
        public ExpanderPanel()
        {
            this.AddHandler(System.Windows.Controls.Expander.ExpandedEvent, new RoutedEventHandler(this.OnExpanderExpanded));
            // Wizard expanders are hooked each time the panel loads; removing the handler before
            // adding it keeps repeated Loaded events from subscribing it twice.
            this.Loaded += (_, __) =>
            {
                foreach (WizardExpander expander in this.Children.OfType<WizardExpander>())
                {
                    expander.IsExpandedChanged -= this.OnWizardExpanderChanged;
                    expander.IsExpandedChanged += this.OnWizardExpanderChanged;
                }
            };
        }

        private void OnExpanderExpanded(object sender, RoutedEventArgs e)
        {
            this.CloseOthers(e.OriginalSource);
        }

        private void OnWizardExpanderChanged(object sender, System.EventArgs e)
        {
            // Collapsing a child also raises IsExpandedChanged, so only an opening calls
            // CloseOthers; this stops the closes from cascading.
            if (((WizardExpander)sender).IsExpanded)
            {
                this.CloseOthers(sender);
            }
        }

        private void CloseOthers(object opened)
        {
            foreach (UIElement child in this.Children)
            {
                // Reference comparison skips exactly the child that opened, whether it came as the
                // event's OriginalSource or as the sender.
                if (ReferenceEquals(child, opened))
                {
                    continue;
                }
                if (child is System.Windows.Controls.Expander expander)
                {
                    expander.IsExpanded = false;
                }
                else if (child is WizardExpander wizardExpander)
                {
                    wizardExpander.IsExpanded = false;
                }
            }
        }
    }
}
