/*
 * Shows a glyph whose visibility follows a predicate over an attached item. Setting Item or
 * VisibilityCheck, or any property change the item reports, re-runs Update. Update collapses the
 * icon unless the check returns true. It raises PropertyChanged only when Visibility actually
 * flips, and subclasses override Update to refresh more state at the same moments.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// An icon shown beside an item (e.g. in a note's icon area). It is visible while VisibilityCheck holds for
    /// the item; it checks again whenever the item reports a change. PropertyChanged tells of a change of
    /// Visibility.
    /// </summary>
    public abstract class IconBase : ContentControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The change callback pushes each new Icon value straight into the inner glyph, so the
        /// glyph always shows the current value.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(IconSet), typeof(IconBase),
                new PropertyMetadata(IconSet.None, (d, e) => ((IconBase)d)._glyph.Icon = (IconSet)e.NewValue));

        private readonly Icons _glyph = new Icons { FontSize = 20, Margin = new Thickness(2) };
        private object _item;
        private Func<object, bool> _visibilityCheck;

        protected IconBase()
        {
            this.Content = this._glyph;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IconSet Icon
        {
            get { return (IconSet)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        public object Item
        {
            get { return this._item; }
            set
            {
                // The old item is unsubscribed before the swap, so a replaced item no longer
                // drives updates. Assigning the same item again unsubscribes and resubscribes it,
                // leaving one handler.
                if (this._item is INotifyPropertyChanged oldItem)
                {
                    oldItem.PropertyChanged -= this.OnItemPropertyChanged;
                }
                this._item = value;
                if (this._item is INotifyPropertyChanged newItem)
                {
                    newItem.PropertyChanged += this.OnItemPropertyChanged;
                }
                this.Update();
            }
        }

        public Func<object, bool> VisibilityCheck
        {
            get { return this._visibilityCheck; }
            set
            {
                this._visibilityCheck = value;
                this.Update();
            }
        }

        protected virtual void Update()
        {
            // A missing check, or one that returns false, collapses the icon; an icon without a
            // VisibilityCheck therefore stays hidden.
            Visibility visibility = this.VisibilityCheck?.Invoke(this.Item) ?? false ? Visibility.Visible : Visibility.Collapsed;
            // Comparing first means repeated updates with an unchanged result raise no
            // PropertyChanged.
            if (this.Visibility != visibility)
            {
                this.Visibility = visibility;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Visibility)));
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Update();
        }
    }
}
