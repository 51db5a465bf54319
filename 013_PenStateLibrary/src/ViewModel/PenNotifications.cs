/*
 * Observable list of PenNotificationViewModel items, with no behaviour of its own.
 */
namespace PenStateLibrary.ViewModel
{
    public class PenNotifications : System.Collections.ObjectModel.ObservableCollection<PenNotificationViewModel>
    {
        public PenNotifications() : base() { }
    }
}
