using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Paper.DataModel;
using Paper.ViewModel;

namespace Paper.Utilities
{
    /// <summary>
    /// Groups the document's pages for the filter panel. The filtered list is flat: each group's
    /// header (a GroupViewModel labelled with what its pages share, holding them) is followed by its
    /// pages, so single pages opened from the panel page through the pages in that order.
    /// </summary>
    public static class ItemFilter
    {
        /// <summary>
        /// One group per pen that wrote the pages last, named by the pen's serial (pages of files
        /// that do not tell the pen in one group with an empty name); groups in order of their names.
        /// </summary>
        public static void FilterByPens(IEnumerable<PageViewModel> pages, ObservableCollection<ItemViewModel> filteredItems, bool incremental)
        {
            var groups = pages
                .GroupBy(page => page.PenSerial ?? "")
                .OrderBy(group => group.Key, StringComparer.CurrentCulture);
            Apply(groups, filteredItems, incremental);
        }

        /// <summary>
        /// One group per day a page was last written on, the latest day first; in each group the
        /// pages last written on come first.
        /// </summary>
        public static void FilterByModifiedTime(IEnumerable<PageViewModel> pages, ObservableCollection<ItemViewModel> filteredItems, bool incremental)
        {
            var groups = pages
                .OrderByDescending(page => page.LastModified)
                .GroupBy(page => page.LastModified.ToString("d", CultureInfo.CurrentCulture));
            Apply(groups, filteredItems, incremental);
        }

        /// <summary>
        /// One group per paper type (the note of the page address); in each group the pages in
        /// order of their page numbers.
        /// </summary>
        public static void FilterByPaperType(IEnumerable<PageViewModel> pages, ObservableCollection<ItemViewModel> filteredItems, bool incremental)
        {
            var groups = pages
                .OrderBy(page => page.PageNumber)
                .GroupBy(page => page.PaperType)
                .OrderBy(group => group.Key, StringComparer.Ordinal);
            Apply(groups, filteredItems, incremental);
        }

        /// <summary>
        /// Makes filteredItems the headers and pages of the groups. A full update starts from an
        /// empty list; an incremental one keeps the headers already listed (by label) and moves,
        /// inserts and removes only what differs.
        /// </summary>
        private static void Apply(IEnumerable<IGrouping<string, PageViewModel>> groups, ObservableCollection<ItemViewModel> filteredItems, bool incremental)
        {
            if (!incremental)
            {
                filteredItems.Clear();
            }

            var headers = filteredItems.OfType<GroupViewModel>().ToDictionary(header => header.Label);
            var wanted = new List<ItemViewModel>();
            foreach (var group in groups)
            {
                GroupViewModel header;
                if (!headers.TryGetValue(group.Key, out header))
                {
                    header = new GroupViewModel(new GroupDataModel { Label = group.Key, Color = GroupColor(group) });
                }

                if (!header.Pages.SequenceEqual(group))
                {
                    header.Pages.Clear();
                    foreach (var page in group)
                    {
                        header.Pages.Add(page);
                    }
                }

                wanted.Add(header);
                wanted.AddRange(group);
            }

            for (int index = 0; index < wanted.Count; index++)
            {
                int current = filteredItems.IndexOf(wanted[index]);
                if (current == index)
                {
                    continue;
                }

                if (current > index)
                {
                    filteredItems.Move(current, index);
                }
                else
                {
                    filteredItems.Insert(index, wanted[index]);
                }
            }

            while (filteredItems.Count > wanted.Count)
            {
                filteredItems.RemoveAt(filteredItems.Count - 1);
            }
        }

        /// <summary>
        /// The pen colour of the group's first page ("#RRGGBB"), so a pen's group shows in its colour.
        /// </summary>
        private static string GroupColor(IEnumerable<PageViewModel> pages)
        {
            var color = pages.First().PenColor;
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }
}
