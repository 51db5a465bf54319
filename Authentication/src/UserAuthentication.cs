using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using InputFramework.MultiUserControls.Utilities;

namespace Authentication
{
    /// <summary>
    /// The user's sign-in state, shared by the app (Singleton&lt;UserAuthentication&gt;.Instance, or
    /// UserAuthentication.Instance through the base class).
    /// The client starts logged out (the sign-in service is not here and nothing signs a user in); while logged
    /// out the licence state is the app's own licence check.
    /// </summary>
    public class UserAuthentication : Singleton<UserAuthentication>, INotifyPropertyChanged
    {
        public UserAuthentication()
        {
            this.Status = Login.LoginStates.LoggedOut;
            this.LoginApi = Login.LoginApis.None;
            this.OrganizationPolicies = OrganizationPolicies.None;
        }

        public Login.LoginStates Status { get; private set; }

        /// <summary>
        /// The API the user signed in with.
        /// </summary>
        public Login.LoginApis LoginApi { get; private set; }

        /// <summary>
        /// Whether the app may be used with full rights: set from the app's licence check at start
        /// (a sign-in whose account holds a valid licence would set it too).
        /// </summary>
        public bool IsLicenseValid
        {
            get
            {
                return _isLicenseValid;
            }
            set
            {
                _isLicenseValid = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLicenseValid)));
            }
        }

        private bool _isLicenseValid;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A device (a shared wall) signed in with its own account rather than a person's.
        /// </summary>
        public bool DeviceMode
        {
            get
            {
                return this.Status == Login.LoginStates.LoggedIn && this.LoginApi == Login.LoginApis.Device;
            }
        }

        /// <summary>
        /// Renews the signed-in user's access token before it is handed to a service; nothing signs a user in, and a
        /// logged-out user holds no token, so there is nothing to renew.
        /// </summary>
        public Task RefreshAuthTokenAsync()
        {
            Trace.TraceInformation("UserAuthentication: logged out, no access token to refresh");
            return Task.CompletedTask;
        }

        /// <summary>
        /// A guest has not signed in with an account.
        /// </summary>
        public bool IsGuest
        {
            get
            {
                return this.Status != Login.LoginStates.LoggedIn;
            }
        }

        /// <summary>
        /// The policies of the signed-in user's organisation.
        /// </summary>
        public OrganizationPolicies OrganizationPolicies { get; private set; }
    }
}
