using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// One step of a wizard (see WizardExpanderPanel): a header with Icon, Title (or Header) and the choice made
    /// in the step (Selected), and the step's content below it while IsExpanded. Touching the header of the
    /// current step opens or closes it; touching the header of an earlier step goes back to that step.
    /// PreviousStepBackground colours the header while the step lies behind the current one.
    /// </summary>
    public class WizardExpander : HeaderedContentControl
    {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(WizardExpander),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsExpandedChanged));

        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected", typeof(string), typeof(WizardExpander), new PropertyMetadata(null));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(IconSet), typeof(WizardExpander), new PropertyMetadata(IconSet.None));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(WizardExpander), new PropertyMetadata(null));

        public static readonly DependencyProperty PreviousStepBackgroundProperty =
            DependencyProperty.Register("PreviousStepBackground", typeof(Brush), typeof(WizardExpander), new PropertyMetadata(null, OnHeaderPartChanged));

        private Border _headerBorder;
        private bool _isPreviousStep;

        public WizardExpander()
        {
            var icon = new FrameworkElementFactory(typeof(Icons));
            icon.SetValue(Icons.IconProperty, new TemplateBindingExtension(IconProperty));
            icon.SetValue(Icons.FontSizeProperty, 20.0);
            icon.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 8, 0));
            icon.SetValue(DockPanel.DockProperty, Dock.Left);
            var selected = new FrameworkElementFactory(typeof(TextBlock));
            selected.SetValue(TextBlock.TextProperty, new TemplateBindingExtension(SelectedProperty));
            selected.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            selected.SetValue(FrameworkElement.MarginProperty, new Thickness(8, 0, 0, 0));
            selected.SetValue(DockPanel.DockProperty, Dock.Right);
            var title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetValue(TextBlock.TextProperty, new TemplateBindingExtension(TitleProperty));
            title.SetValue(DockPanel.DockProperty, Dock.Left);
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            var headerPanel = new FrameworkElementFactory(typeof(DockPanel));
            headerPanel.AppendChild(icon);
            headerPanel.AppendChild(selected);
            headerPanel.AppendChild(title);
            headerPanel.AppendChild(header);
            var headerBorder = new FrameworkElementFactory(typeof(Border), "PART_Header");
            headerBorder.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            headerBorder.SetValue(Border.PaddingProperty, new Thickness(8, 6, 8, 6));
            headerBorder.SetValue(DockPanel.DockProperty, Dock.Top);
            headerBorder.AppendChild(headerPanel);
            var body = new FrameworkElementFactory(typeof(ContentPresenter));
            body.SetValue(ContentPresenter.ContentSourceProperty, "Content");
            body.SetValue(UIElement.VisibilityProperty, new Binding("IsExpanded")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            var root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(headerBorder);
            root.AppendChild(body);
            this.Template = new ControlTemplate(typeof(WizardExpander)) { VisualTree = root };
        }

        public event EventHandler IsExpandedChanged;

        public bool IsExpanded
        {
            get { return (bool)this.GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }

        public string Selected
        {
            get { return (string)this.GetValue(SelectedProperty); }
            set { this.SetValue(SelectedProperty, value); }
        }

        public IconSet Icon
        {
            get { return (IconSet)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        public Brush PreviousStepBackground
        {
            get { return (Brush)this.GetValue(PreviousStepBackgroundProperty); }
            set { this.SetValue(PreviousStepBackgroundProperty, value); }
        }

        /// <summary>
        /// Whether the step lies behind the current step of its wizard (set by the wizard).
        /// </summary>
        internal bool IsPreviousStep
        {
            get { return this._isPreviousStep; }
            set
            {
                this._isPreviousStep = value;
                this.UpdateHeaderBackground();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (this._headerBorder != null)
            {
                this._headerBorder.MouseLeftButtonUp -= this.OnHeaderTouched;
                this._headerBorder.TouchUp -= this.OnHeaderTouched;
            }
            this._headerBorder = this.GetTemplateChild("PART_Header") as Border;
            if (this._headerBorder != null)
            {
                this._headerBorder.MouseLeftButtonUp += this.OnHeaderTouched;
                this._headerBorder.TouchUp += this.OnHeaderTouched;
            }
            this.UpdateHeaderBackground();
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var expander = (WizardExpander)d;
            expander.IsExpandedChanged?.Invoke(expander, EventArgs.Empty);
        }

        private static void OnHeaderPartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WizardExpander)d).UpdateHeaderBackground();
        }

        private void UpdateHeaderBackground()
        {
            if (this._headerBorder == null)
            {
                return;
            }
            if (this.IsPreviousStep && this.PreviousStepBackground != null)
            {
                this._headerBorder.Background = this.PreviousStepBackground;
            }
            else
            {
                this._headerBorder.SetBinding(Border.BackgroundProperty, new Binding("Background") { Source = this });
            }
        }

        private void OnHeaderTouched(object sender, InputEventArgs e)
        {
            e.Handled = true;
            if (this.Parent is WizardExpanderPanel wizard && !ReferenceEquals(wizard.CurrentStep, this))
            {
                wizard.CurrentStep = this;
                return;
            }
            this.IsExpanded = !this.IsExpanded;
        }
    }
}
