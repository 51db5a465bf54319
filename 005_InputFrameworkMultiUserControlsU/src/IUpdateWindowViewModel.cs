/*
 * Contract for a bindable update-window view model. It covers title, version and notes text,
 * download progress and completion, commands to start the update and run the installer, and a
 * postpone time. It also declares download and install failure events, each with a matching Raise
 * method.
 */
namespace InputFramework.MultiUserControls.Utilities
{
    using System;
    using System.ComponentModel;
    using System.Windows.Input;

    public interface IUpdateWindowViewModel : INotifyPropertyChanged
    {
        string Title { get; set; }

        string Version { get; set; }

        string Notes { get; set; }

        double DownloadProgressPercentage { get; set; }

        ICommand StartUpdateCommand { get; set; }

        bool DownloadCompleted { get; set; }

        ICommand InstallInstallerCommand { get; set; }

        DateTime PostponeUntil { get; set; }

        void RaiseDownloadFailed();

        void RaiseInstallFailed();

        event EventHandler DownloadFailed;

        event EventHandler InstallFailed;
    }
}
