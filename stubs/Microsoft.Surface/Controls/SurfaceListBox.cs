// Stand-in for the Surface SDK's SurfaceListBox (Microsoft.Surface.Presentation.Controls): the SDK's touch-enabled
// list box; WPF's ListBox takes touch itself.
using System.Windows.Controls;

namespace Microsoft.Surface.Presentation.Controls
{
    public class SurfaceListBox : ListBox
    {
    }
}
