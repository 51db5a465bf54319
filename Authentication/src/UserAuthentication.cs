using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using InputFramework.MultiUserControls.Utilities;
using Newtonsoft.Json.Linq;

namespace Authentication
{
    /// <summary>
    /// The user's sign-in state, shared by the app (Singleton&lt;UserAuthentication&gt;.Instance, or
    /// UserAuthentication.Instance through the base class).
    /// The client starts logged out; SignInAsync signs a user in at the sign-in service (POST
    /// &lt;service&gt;signin {UserName, Password}, answered by {Token, IsLicenseValid, OrganizationPolicies}),
    /// RefreshAuthTokenAsync renews the token (POST &lt;service&gt;token {Token}). While logged out the
    /// licence state is the app's own licence check.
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

        private static readonly HttpClient HttpClient = new HttpClient();

        private Uri _signInService;

        private string _token;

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
        /// Signs the user in at the sign-in service (its base address, ending in '/') with an account's name and
        /// password: the user is then logged in, with the account's licence state and organisation policies.
        /// </summary>
        /// <exception cref="AuthenticationException">The service refused the name or password.</exception>
        /// <exception cref="HttpRequestException">The service cannot be reached.</exception>
        public async Task SignInAsync(Uri signInService, string userName, string password)
        {
            JObject answer = await PostAsync(new Uri(signInService, "signin"), new JObject { ["UserName"] = userName, ["Password"] = password })
                .ConfigureAwait(false);
            _signInService = signInService;
            this.Status = Login.LoginStates.LoggedIn;
            this.LoginApi = Login.LoginApis.Account;
            this.OrganizationPolicies = (OrganizationPolicies)(int)answer["OrganizationPolicies"];
            _token = (string)answer["Token"];
            this.IsLicenseValid = (bool)answer["IsLicenseValid"];
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// Renews the signed-in user's access token before it is handed to a service; a logged-out user holds
        /// no token, so there is nothing to renew.
        /// </summary>
        /// <exception cref="AuthenticationException">The service no longer accepts the token.</exception>
        public async Task RefreshAuthTokenAsync()
        {
            if (this.Status != Login.LoginStates.LoggedIn)
            {
                Trace.TraceInformation("UserAuthentication: logged out, no access token to refresh");
                return;
            }
            JObject answer = await PostAsync(new Uri(_signInService, "token"), new JObject { ["Token"] = _token }).ConfigureAwait(false);
            _token = (string)answer["Token"];
        }

        private static async Task<JObject> PostAsync(Uri address, JObject body)
        {
            using (var content = new StringContent(body.ToString(), Encoding.UTF8, "application/json"))
            using (var response = await HttpClient.PostAsync(address, content).ConfigureAwait(false))
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new AuthenticationException("The sign-in service refused the user name, password or token.");
                }
                response.EnsureSuccessStatusCode();
                return JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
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
