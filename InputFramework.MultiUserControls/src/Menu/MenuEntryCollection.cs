using System.Collections.ObjectModel;

namespace InputFramework.MultiUserControls.Menu
{
    /// <summary>
    /// The entries of a context menu, in the order shown (an ItemsSource).
    /// </summary>
    public class MenuEntryCollection : ObservableCollection<MenuEntry>
    {
    }
}
