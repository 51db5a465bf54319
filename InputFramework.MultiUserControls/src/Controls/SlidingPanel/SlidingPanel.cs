using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Controls.SlidingPanel
{
    /// <summary>
    /// A panel that slides in from the left edge of the window to DesiredXOffset and stays beside the app menu
    /// (e.g. the paper inbox): a header (HeaderBackground) with a close button over PanelContent. The close button
    /// runs OnSlidingPanelCloseCommand, which removes the panel from the window's sliding panels.
    /// </summary>
    public class SlidingPanel : UserControl
    {
        public static readonly DependencyProperty PanelContentProperty =
            DependencyProperty.Register("PanelContent", typeof(object), typeof(SlidingPanel),
                new PropertyMetadata(null, (d, e) => ((SlidingPanel)d)._content.Content = e.NewValue));

        public static readonly DependencyProperty DesiredXOffsetProperty =
            DependencyProperty.Register("DesiredXOffset", typeof(double), typeof(SlidingPanel),
                new PropertyMetadata(0.0, (d, e) => ((SlidingPanel)d).SlideIn()));

        public static readonly DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(SlidingPanel),
                new PropertyMetadata(null, (d, e) => ((SlidingPanel)d)._header.Background = (Brush)e.NewValue));

        public static readonly DependencyProperty OnSlidingPanelCloseCommandProperty =
            DependencyProperty.Register("OnSlidingPanelCloseCommand", typeof(DelegateCommand), typeof(SlidingPanel), new PropertyMetadata(null));

        private readonly ContentControl _content = new ContentControl();
        private readonly Border _header = new Border { Padding = new Thickness(4) };
        private readonly TranslateTransform _slide = new TranslateTransform();

        public SlidingPanel()
        {
            var close = new System.Windows.Controls.Button
            {
                Content = new Icons { Icon = IconSet.Cancel, FontSize = 18 },
                HorizontalAlignment = HorizontalAlignment.Right,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0)
            };
            close.Click += (_, __) => CommandHelper.ExecuteCommand(this.OnSlidingPanelCloseCommand, new CommandParameterObject(UserContext.CurrentDevice, this, null), this);
            this._header.Child = close;
            var panel = new DockPanel();
            DockPanel.SetDock(this._header, Dock.Top);
            panel.Children.Add(this._header);
            panel.Children.Add(this._content);
            this.Content = panel;
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.RenderTransform = this._slide;
            this.Loaded += (_, __) => this.SlideIn();
        }

        public object PanelContent
        {
            get { return this.GetValue(PanelContentProperty); }
            set { this.SetValue(PanelContentProperty, value); }
        }

        public double DesiredXOffset
        {
            get { return (double)this.GetValue(DesiredXOffsetProperty); }
            set { this.SetValue(DesiredXOffsetProperty, value); }
        }

        public Brush HeaderBackground
        {
            get { return (Brush)this.GetValue(HeaderBackgroundProperty); }
            set { this.SetValue(HeaderBackgroundProperty, value); }
        }

        public DelegateCommand OnSlidingPanelCloseCommand
        {
            get { return (DelegateCommand)this.GetValue(OnSlidingPanelCloseCommandProperty); }
            set { this.SetValue(OnSlidingPanelCloseCommandProperty, value); }
        }

        private void SlideIn()
        {
            if (!this.IsLoaded)
            {
                return;
            }
            double from = -Math.Max(this.ActualWidth, 1);
            this._slide.BeginAnimation(TranslateTransform.XProperty,
                new DoubleAnimation(from, this.DesiredXOffset, TimeSpan.FromMilliseconds(250)) { EasingFunction = new QuadraticEase() });
        }
    }
}
