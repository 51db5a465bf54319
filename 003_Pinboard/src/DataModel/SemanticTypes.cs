using System;

namespace Pinboard.DataModel
{
    /// <summary>
    /// The roles a note can take on the board (ContentItem.SemanticType): a normal note, a landmark
    /// (the title of a group) or a node of a mind map. The names are set by Initialize, which the
    /// view model manager calls before the first board is made.
    /// </summary>
    public static class SemanticTypes
    {
        public static string Normal { get; private set; }

        public static string Landmark { get; private set; }

        public static string Mindmap { get; private set; }

        public static void Initialize()
        {
            Normal = "";
            Landmark = "Landmark";
            Mindmap = "Mindmap";
        }

        /// <summary>
        /// Whether the item is a landmark; the role name is compared without case.
        /// </summary>
        public static bool IsLandmarkItem(ContentItem item)
        {
            return item != null && Landmark != null && string.Equals(item.SemanticType, Landmark, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether the item is a mind-map node; the role name is compared without case.
        /// </summary>
        public static bool IsMindmapItem(ContentItem item)
        {
            return item != null && Mindmap != null && string.Equals(item.SemanticType, Mindmap, StringComparison.OrdinalIgnoreCase);
        }
    }
}
