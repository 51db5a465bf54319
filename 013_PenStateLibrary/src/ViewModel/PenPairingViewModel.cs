/*
 * Drives pen pairing: a scan command starts the shared SollaTroManagerClient singleton and asks it
 * to scan, and the client's ScanningStarted and ScanningCompleted events report progress back.
 * Completed scans fill FoundPens with the devices not yet remembered, and NoPensFound, or IsError
 * with ErrorMessage, tells the view which outcome to show. The pair command marks the chosen pen
 * as pairing and awaits pairing, then removes the pen on success or restores it on failure. Event
 * handlers change bound state through the dispatcher captured in the constructor, and Dispose
 * detaches from the singleton's events.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Utilities;
using TelroFen;
using TelroFen.Client;

namespace PenStateLibrary.ViewModel
{
    class PenPairingViewModel : BindableObject, IDisposable
    {
        private bool _isScanning;
        /// <summary>
        /// Captured from the constructing thread, so this object must be created on the thread that
        /// owns the bound views.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        public ItemObservableCollection<PenStateViewModel> FoundPens { get; }

        private bool _noPensFound;

        public DelegateCommand ScanCommand { get; set; }

        public DelegateCommand PairWithPen { get; }

        public PenPairingViewModel()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;

            FoundPens = new ItemObservableCollection<PenStateViewModel>();

            ScanCommand = new DelegateCommand(ScanForPens_ExecuteTargets, ScanForPens_CanExecuteTargets);
            // Always executable; whether a given pen can be paired is carried by that found pen's
            // PenCanBePaired instead.
            PairWithPen = new DelegateCommand(Pair_ExecuteTargets, _ => true);

            var sollaTroManager = Singleton<SollaTroManagerClient>.Instance;
            // The singleton keeps this instance reachable through these handlers until Dispose
            // removes them.
            sollaTroManager.ScanningStarted += OnScanningStarted;
            sollaTroManager.ScanningCompleted += OnScanningCompleted;
        }

        public bool NoPensFound
        {
            get
            {
                return _noPensFound;
            }
            set
            {
                if (_noPensFound == value)
                    return;
                _noPensFound = value;
                OnPropertyChanged(nameof(NoPensFound));
            }
        }

        public bool IsScanning
        {
            get
            {
                return _isScanning;
            }
            set
            {
                if (_isScanning == value)
                    return;
                _isScanning = value;
                OnPropertyChanged(nameof(IsScanning));
                // Scan availability depends on IsScanning, so the command must re-query CanExecute
                // whenever it changes.
                ScanCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _isError;

        public bool IsError
        {
            get
            {
                return _isError;
            }
            set
            {
                if (_isError == value)
                    return;
                _isError = value;
                OnPropertyChanged(nameof(IsError));
            }
        }

        private string _errorMessage;

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                if (_errorMessage == value)
                    return;
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        #region Command Handling
        bool ScanForPens_CanExecuteTargets(CommandParameterObject arg)
        {
            return !_isScanning;
        }

        /// <summary>
        /// IsScanning turns true only when the client raises ScanningStarted, not here. Exceptions
        /// from Start or ScanForPens are logged and shown through ShowErrorMessage instead of
        /// escaping this async void method.
        /// </summary>
        async void ScanForPens_ExecuteTargets(CommandParameterObject commandParameterObject)
        {
            _dispatcher.Invoke(() => IsError = false);

            try
            {
                FoundPens.Clear();
                NoPensFound = false;
                var sollaTroManager = Singleton<SollaTroManagerClient>.Instance;
                await sollaTroManager.Start();

                sollaTroManager.ScanForPens();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError($"Scanning failed: {ex}");
                ShowErrorMessage(ex.Message);
            }
        }

        private async void Pair_ExecuteTargets(CommandParameterObject commandParameterObject)
        {
            try
            {
                // Parsed as a decimal long and formatted as twelve zero-padded upper-case hex
                // digits, so 255 becomes 0000000000FF. A parse failure skips pairing and reaches
                // the outer catch.
                var penIdLong = long.Parse(commandParameterObject.Parameter);
                var penIdString = penIdLong.ToString("X12");
                // With no matching serial, pairing is still attempted but no list item changes.
                var viewModel = FoundPens.FirstOrDefault(p => p.PenSerial.Equals(penIdString));

                try
                {
                    if (viewModel != null)
                    {
                        // Set before the await so the item shows progress and no longer reports
                        // itself as pairable while the request is pending.
                        viewModel.PenCanBePaired = false;
                        viewModel.PenIsPairing = true;
                    }

                    await Singleton<SollaTroManagerClient>.Instance.PairWithPenAsync(penIdString);
                    Trace.WriteLine("Successfully connected to " + penIdString);

                    if (viewModel != null)
                    {
                        FoundPens.Remove(viewModel);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"Could not pair with pen: {ex}");
                    if (viewModel != null)
                    {
                        viewModel.PenIsPairing = false;
                        viewModel.PenCanBePaired = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Cannot pair with pen: pen id parsing failed:" + ex);
            }
        }
        #endregion

        private void OnScanningStarted(object sender, EventArgs e)
        {
            _dispatcher.Invoke(() => IsScanning = true);
        }

        /// <summary>
        /// Resets IsScanning so scanning can be retried, and clears NoPensFound so a failure shows
        /// as an error rather than as an empty result. Both the scan command and faulted
        /// ScanningCompleted events use it.
        /// </summary>
        void ShowErrorMessage(string message)
        {
            Trace.TraceError("Scanning failed: " + message);
            _dispatcher.Invoke(() =>
            {
                ErrorMessage = message;
                IsError = true;
                IsScanning = false;
                NoPensFound = false;
            });
        }

        private void OnScanningCompleted(object sender, ScanningCompletedEventArgs e)
        {
            Trace.WriteLine($"Scanning completed. Found devices: {e.FoundDevices.Length}");
            // A faulted scan reports its details and adds nothing to FoundPens.
            if (e.Fault != null)
            {
                ShowErrorMessage(e.Fault.Details);
                return;
            }

            // Remembered devices are skipped, so only pens not yet paired are listed. FoundPens is
            // bound, so it is changed on the dispatcher thread.
            _dispatcher.Invoke(() =>
            {
                foreach (var device in e.FoundDevices)
                {
                    if (device.Remembered == false)
                        FoundPens.Add(new PenStateViewModel
                        {
                            IsBluetoothDevice = true,
                            PenSerial = device.Address,
                            PenId = PenEventArgs.GetPenIdFromBluetoothAddress(device.Address),
                            PenConnected = true,
                            PenName = device.Name,
                            PenCanBePaired = true
                        });
                }

                // Computed after filtering, so a scan that found only remembered devices also
                // counts as no pens found.
                NoPensFound = FoundPens.Count == 0;
                IsScanning = false;
            });
        }

        /// <summary>
        /// Without this, the singleton keeps holding this instance and calling its handlers.
        /// </summary>
        public void Dispose()
        {
            var sollaTroManager = Singleton<SollaTroManagerClient>.Instance;
            sollaTroManager.ScanningStarted -= OnScanningStarted;
            sollaTroManager.ScanningCompleted -= OnScanningCompleted;
        }
    }
}
