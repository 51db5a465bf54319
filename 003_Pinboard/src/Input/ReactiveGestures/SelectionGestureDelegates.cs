using System.Windows;
using InputFramework.WPFDevices;

namespace Pinboard.Input.ReactiveGestures
{
    /// <summary>
    /// A user starts to move or scale a selection or group; isInjected tells a gesture made up by
    /// the program (e.g. after a duplicate) from a real one.
    /// </summary>
    public delegate void StartingDelegate(InteractingUser manipulatingUser, bool isInjected, Point? manipulatorPosition);

    /// <summary>
    /// A selection is scaled by scale around manipulationOrigin (null: around its own centre).
    /// </summary>
    public delegate void ScaleSelectionDelegate(double scale, Point? manipulationOrigin, Point? manipulatorPosition);

    /// <summary>
    /// A selection is moved by offset.
    /// </summary>
    public delegate void TranslateSelectionDelegate(Vector offset, Point? manipulatorPosition);
}
