/*
 * Exposes a bindable collection of ReactionCollection entries for its XAML to show as reaction
 * filters, and implements INotifyPropertyChanged through a CallerMemberName helper.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Pinboard.View.Viewer.ContentItems;

namespace Pinboard.AppMenu.Utilities
{
    /// <summary>
    /// Interaction logic for ReactionFilterPanel.xaml
    /// </summary>
    public partial class ReactionFilterPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The default collection is a single instance created at registration, so every panel that
        /// never sets ReactionCollections shares that same collection.
        /// </summary>
        public static readonly DependencyProperty ReactionCollectionsProperty =
            DependencyProperty.Register("ReactionCollections",
                typeof(ObservableCollection<ReactionCollection>), 
                typeof(ReactionFilterPanel), new PropertyMetadata(new ObservableCollection<ReactionCollection>()));

        public ReactionFilterPanel()
        {
            InitializeComponent();
        }

        public ObservableCollection<ReactionCollection> ReactionCollections
        {
            get => (ObservableCollection<ReactionCollection>) GetValue(ReactionCollectionsProperty);
            set => SetValue(ReactionCollectionsProperty, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no argument is given, the calling member's name becomes the property name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
