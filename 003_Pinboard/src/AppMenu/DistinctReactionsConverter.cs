/*
 * Multi-binding converter that counts how many reactions in a collection carry a given reaction
 * string and returns that count as text.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using Pinboard.AppMenu.Utilities;
using Pinboard.DataModel;

namespace Pinboard.AppMenu
{
    public class DistinctReactionsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var reactionObects = values[0] as ObservableCollection<ReactionObject>;
            var reaction = values[1] as string;

            // When either bound value is null or not of the expected type, the count shows as "0"
            // instead of failing.
            if (reaction == null || reactionObects == null)
            {
                return "0";
            }
            
            return reactionObects.Count(r => r.Content == reaction).ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
