// The framework's device layer entry: loads the device drivers for a window. The Evmetix
// digital-pen driver is hardware that is not here, so loading it only writes a trace line. The
// pointer and mouse drivers work over WPF's own mouse, pen and touch input (WindowPointerDriver):
// their devices are announced by WPFTouchPointDevice.DeviceAdded.
using System.Diagnostics;
using System.Windows;

namespace InputFramework
{
    public class InputFrameworkFacade
    {
        public void LoadEvmetixDeviceDriver(Window window)
        {
            Trace.WriteLine("InputFramework stand-in: no Evmetix pen driver to load for " + window.Title);
        }

        public void LoadPointerDeviceAndMouseDeviceDrivers(Window window)
        {
            new WindowPointerDriver(window);
            Trace.WriteLine("InputFramework: pointer and mouse device drivers loaded for " + window.Title);
        }
    }
}
