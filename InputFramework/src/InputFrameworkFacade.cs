// Stand-in for the framework's device layer: the real facade loads the Evmetix digital-pen driver
// and the pointer/mouse device drivers for a window. There are no such devices here, so loading
// only writes a trace line naming the driver.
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
            Trace.WriteLine("InputFramework stand-in: no pointer or mouse device driver to load for " + window.Title);
        }
    }
}
