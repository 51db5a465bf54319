using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using InputFramework.MultiUserControls.Utilities;

namespace InputFramework.MultiUserControls.Controls.AppMenu
{
    /// <summary>
    /// The content of the quick access bar (shown by QuickAccessBar): the file options (document actions) and
    /// the scope options (what is shown), each an entry that may hold sub-entries. MinMarginLeft/Right keep
    /// the bar that far from the window's left and right edges; Position tells where the bar is.
    /// </summary>
    public class QuickAccessBarViewModel : BindableObject
    {
        private double _minMarginLeft;
        private double _minMarginRight;
        private double _position;

        public ObservableCollection<QuickAccessBarMenuItem> FileOptions { get; } = new ObservableCollection<QuickAccessBarMenuItem>();

        public ObservableCollection<QuickAccessBarMenuItem> ScopeOptions { get; } = new ObservableCollection<QuickAccessBarMenuItem>();

        public double MinMarginLeft
        {
            get { return _minMarginLeft; }
            set
            {
                _minMarginLeft = value;
                OnPropertyChanged();
            }
        }

        public double MinMarginRight
        {
            get { return _minMarginRight; }
            set
            {
                _minMarginRight = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Where the bar is: the x coordinate of its centre in its window (set by the bar when it is laid out).
        /// </summary>
        public double Position
        {
            get { return _position; }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    OnPropertyChanged();
                }
            }
        }

        public QuickAccessBarViewModel AddFileOptions(QuickAccessBarMenuItem item)
        {
            this.FileOptions.Add(item);
            return this;
        }

        public QuickAccessBarViewModel AddScopeOptions(QuickAccessBarMenuItem item)
        {
            this.ScopeOptions.Add(item);
            return this;
        }

        /// <summary>
        /// The first entry with the name, among the file options, then the scope options, each entry before
        /// its sub-entries; null when there is none.
        /// </summary>
        public QuickAccessBarMenuItem FindItemByName(string name)
        {
            return Flatten(this.FileOptions.Concat(this.ScopeOptions)).FirstOrDefault(item => item.Name == name);
        }

        private static IEnumerable<QuickAccessBarMenuItem> Flatten(IEnumerable<QuickAccessBarMenuItem> items)
        {
            foreach (QuickAccessBarMenuItem item in items)
            {
                yield return item;
                if (item.Childs != null)
                {
                    foreach (QuickAccessBarMenuItem child in Flatten(item.Childs))
                    {
                        yield return child;
                    }
                }
            }
        }
    }
}
