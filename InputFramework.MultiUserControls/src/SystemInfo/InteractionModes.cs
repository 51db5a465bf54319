namespace InputFramework.MultiUserControls.SystemInfo
{
    /// <summary>
    /// Who may use an app at a time: one user (touch moves the canvas like a mouse user would) or
    /// several users, where touch either only navigates or has the full tool set.
    /// </summary>
    public enum InteractionModes
    {
        SingleUser,
        MultiUser_TouchNavigationOnly,
        MultiUser_TouchFullTooling
    }

    /// <summary>
    /// What touch does in multi-user mode, as the options page shows it.
    /// </summary>
    public enum TouchInteractionModes
    {
        Unknown,
        MoveCanvas,
        FullTooling
    }
}
