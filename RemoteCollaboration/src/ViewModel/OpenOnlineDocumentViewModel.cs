using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using InputFramework.MultiUserControls.Utilities;

namespace RemoteCollaboration.ViewModel
{
    /// <summary>
    /// The "open online document" entry: the user types a document id or flow: address (the field bound to
    /// DocumentId) and presses Open; it is checked with the given function and, when it can be opened, handed to
    /// the open command as the document's flow:// link, as a link given to the app is.
    /// </summary>
    public class OpenOnlineDocumentViewModel : INotifyPropertyChanged
    {
        public enum CanOpenDocumentResult
        {
            CanOpen,
            PasswordRequired,
            InvalidDocumentId
        }

        private readonly ICommand _openCommand;
        private readonly Func<string, Task<CanOpenDocumentResult>> _canOpen;
        private string _documentId;
        private CanOpenDocumentResult? _checkResult;

        public OpenOnlineDocumentViewModel(ICommand openCommand, Func<string, Task<CanOpenDocumentResult>> canOpen)
        {
            _openCommand = openCommand;
            _canOpen = canOpen;
            Open = new DelegateCommand(_ => OpenAsync().Forget());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string DocumentId
        {
            get { return _documentId; }
            set { _documentId = value; OnPropertyChanged(nameof(DocumentId)); }
        }

        /// <summary>
        /// The open button's command: OpenAsync.
        /// </summary>
        public ICommand Open { get; }

        /// <summary>
        /// The result of the last check, null before one.
        /// </summary>
        public CanOpenDocumentResult? CheckResult
        {
            get { return _checkResult; }
            private set { _checkResult = value; OnPropertyChanged(nameof(CheckResult)); }
        }

        /// <summary>
        /// Checks the id and opens its flow:// link through the open command unless the id is invalid; true when opened.
        /// </summary>
        public async Task<bool> OpenAsync()
        {
            if (!DocumentUrl.TryParse((DocumentId ?? string.Empty).Trim(), out DocumentUrl address, DocumentUrl.Schemes.Flow))
            {
                CheckResult = CanOpenDocumentResult.InvalidDocumentId;
                return false;
            }
            CheckResult = await _canOpen(address.DocumentId);
            if (CheckResult == CanOpenDocumentResult.InvalidDocumentId)
            {
                return false;
            }
            var parameter = new CommandParameterObject(address.ToString());
            if (!_openCommand.CanExecute(parameter))
            {
                return false;
            }
            _openCommand.Execute(parameter);
            return true;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
