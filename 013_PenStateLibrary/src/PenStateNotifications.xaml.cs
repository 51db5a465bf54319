/*
 * Keeps a queue of pen notifications on screen: up to MAX_NOTIFICATIONS are shown in
 * Notifications, further ones wait in _buffer and move up one at a time as shown ones are removed.
 * Adding and removing run on the application dispatcher, so these changes to both lists happen on
 * the UI thread in posting order. Removal starts from the close command, which carries a
 * notification Id, or when a notification's grid shrinks to zero height. The control shows itself
 * when something is displayed and hides when nothing is.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Utilities;
using PenStateLibrary.ViewModel;

namespace PenStateLibrary
{
    /// <summary>
    /// Interaction logic for PenStateNotifications.xaml
    /// </summary>
    public partial class PenStateNotifications : UserControl
    {
        public PenStateNotifications()
        {
            // Created before InitializeComponent so the command already exists when the XAML is
            // loaded and wired.
            CloseNotification = new DelegateCommand();
            InitializeComponent();

            // The notification list element binds to the shown collection, not to the control
            // itself.
            NotificationsControl.DataContext = Notifications;
            CloseNotification.CanExecuteTargets += CanStartCloseNotification;
            CloseNotification.ExecuteTargets += StartCloseNotification;
        }

        private const byte MAX_NOTIFICATIONS = 4;
        /// <summary>
        /// Source of notification Ids; only accepted notifications take one, so Ids rise by one per
        /// shown or buffered item.
        /// </summary>
        private int _count = 0;
        public DelegateCommand CloseNotification { get; private set; }

        #region Dependency properties

        public static readonly DependencyProperty OpenCommandProperty =
            DependencyProperty.Register(nameof(OpenCommand), typeof(DelegateCommand), typeof(PenStateNotifications),
                new UIPropertyMetadata(default(DelegateCommand)));
        #endregion

        /// <summary>
        /// Gets/Sets the command to invoke when the Notification area itself is clicked.
        /// </summary>
        public DelegateCommand OpenCommand
        {
            get => (DelegateCommand)GetValue(OpenCommandProperty);
            set => SetValue(OpenCommandProperty, value);
        }

        public PenNotifications Notifications = new PenNotifications();
        private readonly PenNotifications _buffer = new PenNotifications();


        public void AddNotification(PenNotificationViewModel notification, bool doNotAddIfLastIsSimilar = true)
        {
            // Example: with four shown, Count + 1 is 5 > 4, so a fifth notification goes to
            // _buffer instead of the screen.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Similarity is checked against both buffered and shown items, so a repeat is
                // dropped even while its twin is still waiting.
                if (doNotAddIfLastIsSimilar && AnySimilarItemInQueue(notification))
                {
                    return;
                }
                notification.Id = _count++;
                if (Notifications.Count + 1 > MAX_NOTIFICATIONS)
                {
                    _buffer.Add(notification);
                }
                else
                {
                    Notifications.Add(notification);
                }
                if (Notifications.Count > 0)
                {
                    Visibility = Visibility.Visible;
                }
            });
        }

        public void RemoveNotification(PenNotificationViewModel notification)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                if (Notifications.Contains(notification))
                {
                    Notifications.Remove(notification);
                }
                // Promotes the oldest buffered notification into the freed slot, keeping first-in
                // first-out order.
                if (_buffer.Count > 0)
                {
                    Notifications.Add(_buffer[0]);
                    _buffer.RemoveAt(0);
                }
                if (Notifications.Count < 1)
                {
                    // Hidden rather than Collapsed, so the control keeps its layout space while
                    // empty.
                    Visibility = Visibility.Hidden;
                }

            });
        }

        private bool AnySimilarItemInQueue(PenNotificationViewModel notification)
        {
            foreach (var item in _buffer)
            {
                if (notification.IsSimilar(item))
                {
                    return true;
                }
            }

            foreach (var item in Notifications)
            {
                if (notification.IsSimilar(item))
                {
                    return true;
                }
            }

            return false;
        }

        private void NotificationWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Acts only once a notification's grid reaches zero height; any other size change is
            // ignored.
            if (e.NewSize.Height != 0)
            {
                return;
            }
            if (sender is Grid element && element.Tag != null)
            {
                // The grid's Tag holds the notification Id as text; First throws if no shown
                // notification has that Id.
                RemoveNotification(
                    Notifications.First(n =>
                        n.Id == int.Parse(element.Tag.ToString())));
            }
        }

        private bool CanStartCloseNotification(object parameter)
        {
            return true;
        }

        private void StartCloseNotification(object parameter)
        {
            if (parameter is CommandParameterObject commandParameter)
            {
                // The parameter text is parsed as a short and widened to int; text that is not a
                // number throws.
                int Id = short.Parse(commandParameter.Parameter);
                var removes =
                    Notifications.Where(n =>
                        n.Id == Id).ToList();
                // Removes only when exactly one shown notification has that Id; none or several
                // are left alone.
                if (removes.Count == 1)
                {
                    RemoveNotification(removes.First());
                }
            }

        }

        private void PenNotificationTouchUp(object sender, TouchEventArgs e)
        {
            var parameter = new CommandParameterObject(null, null);
            OpenCommand.CanExecute(parameter, null);
            OpenCommand.Execute(parameter, null);
        }

        private void CloseButtonTouchUp(object sender, TouchEventArgs e)
        {
            // Marking the touch handled stops it bubbling to ancestor touch-up handlers.
            e.Handled = true;
        }
    }
}
