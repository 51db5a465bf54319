namespace Authentication
{
    /// <summary>
    /// The states and sign-in APIs of a user's login.
    /// </summary>
    public static class Login
    {
        public enum LoginStates
        {
            LoggedOut,
            LoggedIn
        }

        /// <summary>
        /// The API a user signed in with; None while logged out. Account: a person's account name and
        /// password. Device: a shared device signed in with its own account.
        /// </summary>
        public enum LoginApis
        {
            None,
            Account,
            Device
        }
    }
}
