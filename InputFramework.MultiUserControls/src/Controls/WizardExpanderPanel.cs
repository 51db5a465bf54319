using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// A wizard: its children are steps. It shows the way taken to the current step: the earlier steps on the way
    /// closed (their headers tell the choice made), the current step (CurrentStep, at first the first child)
    /// open, and hides all other steps. Setting CurrentStep to a step on the way goes back to it; setting another
    /// step goes on from the current one. CurrentStepChanged tells of each change.
    /// </summary>
    public class WizardExpanderPanel : StackPanel
    {
        public static readonly DependencyProperty CurrentStepProperty =
            DependencyProperty.Register("CurrentStep", typeof(FrameworkElement), typeof(WizardExpanderPanel),
                new PropertyMetadata(null, OnCurrentStepChanged));

        private readonly List<FrameworkElement> _way = new List<FrameworkElement>();

        public WizardExpanderPanel()
        {
            this.Loaded += (_, __) =>
            {
                if (this.CurrentStep == null)
                {
                    this.CurrentStep = this.Children.OfType<FrameworkElement>().FirstOrDefault();
                }
            };
        }

        public event EventHandler CurrentStepChanged;

        public FrameworkElement CurrentStep
        {
            get { return (FrameworkElement)this.GetValue(CurrentStepProperty); }
            set { this.SetValue(CurrentStepProperty, value); }
        }

        private static void OnCurrentStepChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (WizardExpanderPanel)d;
            var step = (FrameworkElement)e.NewValue;
            int index = panel._way.IndexOf(step);
            if (index >= 0)
            {
                panel._way.RemoveRange(index + 1, panel._way.Count - index - 1);
            }
            else if (step != null)
            {
                if (panel._way.Count == 0 && !ReferenceEquals(step, panel.Children.OfType<FrameworkElement>().FirstOrDefault()))
                {
                    panel._way.Add(panel.Children.OfType<FrameworkElement>().First());
                }
                panel._way.Add(step);
            }
            panel.UpdateSteps();
            panel.CurrentStepChanged?.Invoke(panel, EventArgs.Empty);
        }

        private void UpdateSteps()
        {
            foreach (FrameworkElement child in this.Children.OfType<FrameworkElement>())
            {
                bool onWay = this._way.Contains(child);
                bool isCurrent = ReferenceEquals(child, this.CurrentStep);
                child.Visibility = onWay ? Visibility.Visible : Visibility.Collapsed;
                if (child is WizardExpander expander)
                {
                    expander.IsPreviousStep = onWay && !isCurrent;
                    expander.IsExpanded = isCurrent;
                }
            }
        }
    }
}
