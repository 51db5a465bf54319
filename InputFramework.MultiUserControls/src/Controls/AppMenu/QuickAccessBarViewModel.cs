using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace InputFramework.MultiUserControls.Controls.AppMenu
{
    /// <summary>
    /// The content of the quick access bar (shown by QuickAccessBar): the file options (document actions) and
    /// the scope options (what is shown), each an entry that may hold sub-entries.
    /// </summary>
    public class QuickAccessBarViewModel
    {
        public ObservableCollection<QuickAccessBarMenuItem> FileOptions { get; } = new ObservableCollection<QuickAccessBarMenuItem>();

        public ObservableCollection<QuickAccessBarMenuItem> ScopeOptions { get; } = new ObservableCollection<QuickAccessBarMenuItem>();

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
