namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// On which touch event a touch button runs its command.
    /// </summary>
    public enum ExecuteMode
    {
        ExecuteOnDown,
        ExecuteOnUp,
        ExecuteOnEnter,
        ExecuteOnLeave
    }
}
