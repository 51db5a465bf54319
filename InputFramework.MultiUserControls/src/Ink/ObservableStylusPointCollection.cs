using System.Collections.Generic;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Ink
{
    /// <summary>
    /// Stylus points of a stroke; changes are reported through StylusPointCollection.Changed.
    /// </summary>
    public class ObservableStylusPointCollection : StylusPointCollection
    {
        public ObservableStylusPointCollection()
        {
        }

        public ObservableStylusPointCollection(IEnumerable<StylusPoint> stylusPoints)
            : base(stylusPoints)
        {
        }
    }
}
