using System.Windows;

namespace InputFramework.MultiUserControls.Controls.AppMenu
{
    /// <summary>
    /// Start values for every app menu view: where its entries sit vertically, and whether the user may move
    /// them (top, centre, bottom) with the alignment button. An app sets them before it builds its window.
    /// </summary>
    public static class AppMenuPropertyDefaults
    {
        public static bool IsSwitchingMenuAlignmentAllowed { get; set; }

        public static VerticalAlignment DefaultMenuItemsVerticalAlignment { get; set; } = VerticalAlignment.Top;
    }
}
