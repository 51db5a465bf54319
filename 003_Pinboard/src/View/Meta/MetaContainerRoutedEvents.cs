/*
 * Registers three bubbling routed events owned by MetaContainer (transformation starting, changed
 * and completed), with static helpers to add or remove handlers on any UIElement and to raise each
 * event. The raise helpers wrap the affected containers, an optional interaction point and an
 * optional touch device in TransformationRoutedEventArgs before calling RaiseEvent on the given
 * element. The starting raise sets IsBeingManipulated to true on every listed container and the
 * completed raise sets it back to false, both before raising. The changed raise leaves the flag
 * alone, so only pairing starting with completed keeps the flag consistent.
 */
using System.Collections.Generic;
using System.Windows;
using InputFramework.WPFDevices;

namespace Pinboard.View
{
    public static class MetaContainerTransformationRoutedEvents
    {
        /// <summary>
        /// Bubble routing means handlers on the raising element and on all its ancestors receive
        /// the event; the handler type is the plain RoutedEventHandler, so handlers must cast the
        /// args to TransformationRoutedEventArgs to read the containers.
        /// </summary>
        public static readonly RoutedEvent TransformationCompletedEvent = EventManager.RegisterRoutedEvent(
            "TransformationCompleted",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(MetaContainer));

        /// <summary>
        /// Adds the handler through UIElement.AddHandler, so it works on any element on the
        /// bubbling route, not only on MetaContainer.
        /// </summary>
        public static void AddTransformationCompletedHandler(RoutedEventHandler handler, UIElement element)
        {
            element.AddHandler(TransformationCompletedEvent, handler);
        }

        public static void RemoveTransformationCompletedHandler(RoutedEventHandler handler, UIElement element)
        {
            element.RemoveHandler(TransformationCompletedEvent, handler);
        }

        public static void RaiseTransformationCompletedEvent(UIElement element, List<MetaContainer> transformedContainers, Point? interactionPoint = null, WPFTouchPointDevice device = null)
        {
            var args = new TransformationRoutedEventArgs(element, transformedContainers, interactionPoint, TransformationCompletedEvent, device);
            // The flag is cleared before RaiseEvent, so handlers on the route already see the
            // containers as no longer manipulated; a null list throws here before any event is
            // raised.
            transformedContainers.ForEach(container => container.IsBeingManipulated = false);
            element.RaiseEvent(args);
        }

        public static readonly RoutedEvent TransformationStartingEvent = EventManager.RegisterRoutedEvent(
            "TransformationStarting",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(MetaContainer));

        public static void AddTransformationStartingHandler(RoutedEventHandler handler, UIElement element)
        {
            element.AddHandler(TransformationStartingEvent, handler);
        }

        public static void RemoveTransformationStartingHandler(RoutedEventHandler handler, UIElement element)
        {
            element.RemoveHandler(TransformationStartingEvent, handler);
        }

        public static void RaiseTransformationStartingEvent(UIElement element, List<MetaContainer> transformedContainers, Point? interactionPoint = null, WPFTouchPointDevice device = null)
        {
            var args = new TransformationRoutedEventArgs(element, transformedContainers, interactionPoint, TransformationStartingEvent, device);
            // Set before raising, so handlers of the starting event already observe the containers
            // as manipulated.
            transformedContainers.ForEach(container => container.IsBeingManipulated = true);
            element.RaiseEvent(args);
        }

        public static readonly RoutedEvent TransformationChangedEvent = EventManager.RegisterRoutedEvent(
            "TransformationChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(MetaContainer));

        public static void AddTransformationChangedHandler(RoutedEventHandler handler, UIElement element)
        {
            element.AddHandler(TransformationChangedEvent, handler);
        }

        public static void RemoveTransformationChangedHandler(RoutedEventHandler handler, UIElement element)
        {
            element.RemoveHandler(TransformationChangedEvent, handler);
        }

        /// <summary>
        /// Unlike starting and completed, this raise leaves IsBeingManipulated untouched and only
        /// forwards the data.
        /// </summary>
        public static void RaiseTransformationChangedEvent(UIElement element, List<MetaContainer> transformedContainers, Point? interactionPoint = null, WPFTouchPointDevice device = null)
        {
            var args = new TransformationRoutedEventArgs(element, transformedContainers, interactionPoint, TransformationChangedEvent, device);
            element.RaiseEvent(args);
        }
    }

    /// <summary>
    /// Carries the list of transformed containers, the optional touch device and the optional
    /// interaction point; all three may be null, since the raise helpers default the last two.
    /// </summary>
    public class TransformationRoutedEventArgs : RoutedEventArgs
    {
        public List<MetaContainer> TransformedContainers { get; set; }
        public WPFTouchPointDevice Device { get; set; }
        public Point? InteractionPoint { get; set; }

        /// <summary>
        /// The base constructor stores the routed event and uses the raising element as the event's
        /// Source.
        /// </summary>
        public TransformationRoutedEventArgs(UIElement sender, List<MetaContainer> affectedContainers, Point? interactionPoint, RoutedEvent associatedEvent, WPFTouchPointDevice device) : base(associatedEvent, sender)
        {
            TransformedContainers = affectedContainers;
            InteractionPoint = interactionPoint;
            Device = device;
        }
    }
}
