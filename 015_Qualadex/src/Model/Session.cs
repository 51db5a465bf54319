using System.Security;
using Qualadex.ViewModel;

namespace Qualadex.Model
{
    /// <summary>
    /// The open document: its stored model, its view model (Document) and the session state the
    /// window needs (read-only, remote, password, display name).
    /// </summary>
    public class Session : ModelBase
    {
        private bool _isReadOnly;

        /// <summary>
        /// A new, empty session.
        /// </summary>
        public Session() : this(new SessionModel())
        {
        }

        public Session(SessionModel sessionModel)
        {
            SessionModel = sessionModel;
            Document = new DocumentVM(sessionModel);
            SessionDisplayName = "Sketch";
        }

        public SessionModel SessionModel { get; }

        public DocumentVM Document { get; }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { SetProperty(ref _isReadOnly, value); }
        }

        /// <summary>
        /// True when the document is shared through the collaboration server.
        /// </summary>
        public bool IsRemote { get; set; }

        /// <summary>
        /// Password of a remote document; null when it has none.
        /// </summary>
        public SecureString Password { get; set; }

        public string SessionDisplayName { get; set; }

        /// <summary>
        /// Remembers that the device drew in this session; each id is kept once.
        /// </summary>
        public void AddInputDevice(object deviceId)
        {
            string id = deviceId?.ToString();
            if (id != null && !SessionModel.InputDevices.Contains(id))
            {
                SessionModel.InputDevices.Add(id);
            }
        }
    }
}
