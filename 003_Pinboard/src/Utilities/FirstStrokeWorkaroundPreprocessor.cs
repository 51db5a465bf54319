/*
 * A PreProcessorBase for a WPF touch-point device whose point-down, drag and up overrides have
 * empty bodies; it keeps no state and only passes the device to the base constructor.
 */
using InputFramework.DeviceDriver;
using InputFramework.WPFDevices;
using InputFramework.WPFDevices.PreProcessing;

namespace Pinboard.Utilities
{
    class FirstStrokeWorkaroundPreprocessor : PreProcessorBase
    {
        public FirstStrokeWorkaroundPreprocessor(WPFTouchPointDevice device)
            : base(device)
        {

        }

        public override void OnPointDown(object sender, PointEventArgs e)
        {
        }

        public override void OnPointDrag(object sender, PointEventArgs e)
        {
        }

        public override void OnPointUp(object sender, PointEventArgs e)
        {
        }
    }
}
