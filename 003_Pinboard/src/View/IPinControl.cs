namespace Pinboard.View
{
    /// <summary>
    /// The pin of a connectable element: it shows whether the element is connected and glows while
    /// twine is dragged over it.
    /// </summary>
    public interface IPinControl
    {
        void ConnectPin();

        void DisconnectPin();

        void SetConnectedPinsShortTermState(Pin.PinState state);
    }
}
