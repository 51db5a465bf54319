using System;
using System.Windows.Input;
using InputFramework.MultiUserControls.Utilities;

namespace InputFramework.MultiUserControls.Controls.Update
{
    /// <summary>
    /// What the update dialog shows and offers; the update checker fills it (version, notes, commands, progress)
    /// and raises the failures through RaiseDownloadFailed/RaiseInstallFailed.
    /// </summary>
    public class UpdateWindowViewModel : BindableObject, IUpdateWindowViewModel
    {
        private string _title;
        private string _version;
        private string _notes;
        private double _downloadProgressPercentage;
        private ICommand _startUpdateCommand;
        private bool _downloadCompleted;
        private ICommand _installInstallerCommand;
        private DateTime _postponeUntil;

        public event EventHandler DownloadFailed;

        public event EventHandler InstallFailed;

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged(); }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; OnPropertyChanged(); }
        }

        public string Notes
        {
            get { return _notes; }
            set { _notes = value; OnPropertyChanged(); }
        }

        public double DownloadProgressPercentage
        {
            get { return _downloadProgressPercentage; }
            set { _downloadProgressPercentage = value; OnPropertyChanged(); }
        }

        public ICommand StartUpdateCommand
        {
            get { return _startUpdateCommand; }
            set { _startUpdateCommand = value; OnPropertyChanged(); }
        }

        public bool DownloadCompleted
        {
            get { return _downloadCompleted; }
            set { _downloadCompleted = value; OnPropertyChanged(); }
        }

        public ICommand InstallInstallerCommand
        {
            get { return _installInstallerCommand; }
            set { _installInstallerCommand = value; OnPropertyChanged(); }
        }

        public DateTime PostponeUntil
        {
            get { return _postponeUntil; }
            set { _postponeUntil = value; OnPropertyChanged(); }
        }

        public void RaiseDownloadFailed()
        {
            DownloadFailed?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseInstallFailed()
        {
            InstallFailed?.Invoke(this, EventArgs.Empty);
        }
    }
}
