/*
 * Registers the three bubbling routed events that the preprocessors raise on the element under a
 * contact, together with the static Add and Remove handler methods that code and XAML use to
 * attach to them. The methods named with "EventHandler" forward to the ones named with "Handler",
 * so both names reach the same event.
 */
using System.Windows;

namespace InputFramework.WPFDevices.PreProcessing
{
    /// <summary>
    /// The routed events the preprocessors raise on the element under a device's contact. They
    /// bubble; XAML can attach them (e.g. pre:PreProcessor.SingleTap="OnTap").
    /// </summary>
    public static class PreProcessor
    {
        public delegate void SingleTapRoutedEventHandler(object sender, SingleTapRoutedEventArgs e);

        public delegate void LongDownRoutedEventHandler(object sender, LongDownRoutedEventArgs e);

        public delegate void GestureRecognizedRoutedEventHandler(object sender, GestureRecognizedRoutedEventArgs e);

        public static readonly RoutedEvent SingleTapEvent = EventManager.RegisterRoutedEvent(
            "SingleTap", RoutingStrategy.Bubble, typeof(SingleTapRoutedEventHandler), typeof(PreProcessor));

        /// <summary>
        /// Raised by PreProcessorBase either after the long-down delay or on release, depending on
        /// LongDownOnlyOnUp.
        /// </summary>
        public static readonly RoutedEvent LongDownEvent = EventManager.RegisterRoutedEvent(
            "LongDown", RoutingStrategy.Bubble, typeof(LongDownRoutedEventHandler), typeof(PreProcessor));

        /// <summary>
        /// Raised by DefaultPreProcessor when a second tap completes a double tap.
        /// </summary>
        public static readonly RoutedEvent GestureRecognizedEvent = EventManager.RegisterRoutedEvent(
            "GestureRecognized", RoutingStrategy.Bubble, typeof(GestureRecognizedRoutedEventHandler), typeof(PreProcessor));

        /// <summary>
        /// The cast throws InvalidCastException for a DependencyObject that is not an
        /// IInputElement, such as a Freezable; UIElement and ContentElement pass.
        /// </summary>
        public static void AddSingleTapHandler(DependencyObject element, SingleTapRoutedEventHandler handler)
        {
            ((IInputElement)element).AddHandler(SingleTapEvent, handler);
        }

        public static void RemoveSingleTapHandler(DependencyObject element, SingleTapRoutedEventHandler handler)
        {
            ((IInputElement)element).RemoveHandler(SingleTapEvent, handler);
        }

        public static void AddSingleTapEventHandler(DependencyObject element, SingleTapRoutedEventHandler handler)
        {
            // Attaches to the same SingleTapEvent, so a handler added under either name is removed
            // by either Remove method.
            AddSingleTapHandler(element, handler);
        }

        public static void RemoveSingleTapEventHandler(DependencyObject element, SingleTapRoutedEventHandler handler)
        {
            RemoveSingleTapHandler(element, handler);
        }

        public static void AddLongDownHandler(DependencyObject element, LongDownRoutedEventHandler handler)
        {
            ((IInputElement)element).AddHandler(LongDownEvent, handler);
        }

        public static void AddLongDownEventHandler(DependencyObject element, LongDownRoutedEventHandler handler)
        {
            // Forwards to AddLongDownHandler, so the same cast rule applies.
            AddLongDownHandler(element, handler);
        }
    }
}
