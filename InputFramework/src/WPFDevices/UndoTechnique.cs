namespace InputFramework.WPFDevices
{
    /// <summary>
    /// Which part of the shared history a user's undo works on.
    /// </summary>
    public enum UndoTechnique
    {
        /// <summary>The last step of anybody.</summary>
        GlobalUndo,
        /// <summary>The last step of the undoing user.</summary>
        UserUndo,
        /// <summary>The last step on the page the user's menu is on.</summary>
        PageUndo,
        /// <summary>The last step in the visible part of the canvas.</summary>
        VisibleSpaceUndo,
        /// <summary>The last step in the cluster of strokes around the user's menu.</summary>
        RegionalClusteringUndo,
        /// <summary>The last step in a vertical band around the user's menu.</summary>
        RegionalGuidelineUndo,
        /// <summary>The last step in the region of the tracked person in front of the surface.</summary>
        RegionalTrackingUndo
    }
}
