namespace PenStateLibrary.ViewModel
{
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Linq;
  using InputFramework.MultiUserControls.Utilities;
  using PenConfigLibrary;

  /// <summary>
  /// This is the viewmodel class for the state view of the app.
  /// </summary>
  public class StateViewModel : BindableObject
  {
    /// <summary>
    /// Prefix of generated pen names.
    /// </summary>
    private const string InitPenName = "New Pen_";

    /// <summary>
    /// Delegate invoked on pen events.
    /// </summary>
    /// <param name="viewModel">The pen state view model on which the event occurred.</param>
    public delegate void PenEventDelegate(PenStateViewModel viewModel);

    /// <summary>
    /// Delegate invoked if decoding errors occur.
    /// </summary>
    /// <param name="viewModel">The pen state view model on which the event occurred.</param>
    /// <param name="type">The type of failure.</param>
    public delegate void PenDecodingErrorDelegate(PenStateViewModel viewModel, object type);

    /// <summary>
    /// Event for low pen battery.
    /// </summary>
    public event PenEventDelegate OnBatteryWarning;

    /// <summary>
    /// Event for critical low pen battery.
    /// </summary>
    public event PenEventDelegate OnBatteryCritical;

    /// <summary>
    /// Event for occured decoding errors.
    /// </summary>
    public event PenDecodingErrorDelegate OnPenDecodingErrorOccured;

    /// <summary>
    /// indicator if pen service is available.
    /// </summary>
    private bool _isSollaTroServiceAvailable;

    /// <summary>
    /// indicator if evmetix pen driver library is available.
    /// </summary>
    private bool _isEvmetixPenServiceAvailable;

    /// <summary>
    /// Command to delete all pen name sets.
    /// </summary>
    public DelegateCommand ResetAllPenNames { get; }

    /// <summary>
    /// Command to delete a specific pen name set.
    /// </summary>
    public DelegateCommand DeletePairedPen { get; }

    /// <summary>
    /// Command to delete all pen name sets without any connected one.
    /// </summary>
    public DelegateCommand DeleteAllPairedPens { get; }

    /// <summary>
    /// Command to set a specific pen name set in edit mode.
    /// </summary>
    public DelegateCommand SetInEditingMode { get; }

    /// <summary>
    /// Constructor of the viewmodel for state information.
    /// It initializes the known pens with the stored pen names.
    /// After that all commands that could affect data are initialized.
    /// Finally a handler is registerd that receives collection change event.
    /// </summary>
    public StateViewModel()
    {
      ConnectedPens = new ItemObservableCollection<PenStateViewModel>();
      KnownPens = new ItemObservableCollection<PenStateViewModel>();

      LoadPenConfigs();

      ResetAllPenNames = new DelegateCommand(
        ExecuteResetAllPenNames,
        _ => true);
      DeletePairedPen = new DelegateCommand(
        ExecuteDeletePairedPen,
        _ => true);
      DeleteAllPairedPens = new DelegateCommand(
        ExecuteDeleteAllPairedPens,
        _ => true);
      SetInEditingMode = new DelegateCommand(
        ExecuteSetInEditingMode,
        _ => true);
      
      // The setters raise PropertyChanged, so bound views start out showing both services as
      // unavailable.
      IsEvmetixPenServiceAvailable = false;
      IsSollaTroServiceAvailable = false;

      // The subscription comes after LoadPenConfigs. That method fills only KnownPens, so
      // ConnectedPens is still empty and no pen goes without battery handlers.
      ConnectedPens.CollectionChanged += ConnectedPens_CollectionChanged;
    }

    /// <summary>
    /// Gets a list of all connected pens.
    /// </summary>
    public ItemObservableCollection<PenStateViewModel> ConnectedPens { get; }

    /// <summary>
    /// Gets a list of all known pens.
    /// </summary>
    public ItemObservableCollection<PenStateViewModel> KnownPens { get; }

    /// <summary>
    /// Gets or sets a value indicating whether the SollaTro service is available and registered.
    /// </summary>
    /// <value>True if the service is available, false otherwise.</value>
    public bool IsSollaTroServiceAvailable
    {
      get
      {
        return _isSollaTroServiceAvailable;
      }

      set
      {
        _isSollaTroServiceAvailable = value;
        OnPropertyChanged("IsSollaTroServiceAvailable");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the Evmetix library is available and registered.
    /// </summary>
    /// <value>True if the library is available, false otherwise.</value>
    public bool IsEvmetixPenServiceAvailable
    {
      get
      {
        return _isEvmetixPenServiceAvailable;
      }

      set
      {
        _isEvmetixPenServiceAvailable = value;
        OnPropertyChanged("IsEvmetixPenServiceAvailable");
      }
    }

    /// <summary>
    /// Returns a view model of a connected pen if it exists.
    /// </summary>
    /// <param name="penSerial">The serial string of the pen.</param>
    /// <returns>Null if no connected pen has this serial number, otherwise the view model of the connected pen.</returns>
    public PenStateViewModel GetConnectedPenStateModel(string penSerial)
    {
      return ConnectedPens.FirstOrDefault(p => p.PenSerial.Equals(penSerial));
    }

    /// <summary>
    /// Returns a viewmodel if its pen serial corresponds and it is not added in the connected penlist.
    /// </summary>
    /// <param name="penSerial">The pen id string.</param>
    /// <returns>Returns a viewmodel if its pen id corresponds.</returns>
    public PenStateViewModel GetKnownPenStateModel(string penSerial)
    {
      // Unlike GetConnectedPenStateModel, this uses string equality, so a known pen with a null
      // serial does not throw during the search.
      return KnownPens.FirstOrDefault(p => p.PenSerial == penSerial);
    }

    /// <summary>
    /// Check if the received decoding error count is above a defined count and an error handling method should be initiated.
    /// </summary>
    /// <param name="pen">The pen state view model on which the event has occurred.</param>
    public void UpdateAndProcessDecodingErrors(PenStateViewModel pen)
    {
      if (pen == null)
      {
        throw new ArgumentNullException(nameof(pen));
      }

      // A decoding error is raised only after the pen has had no tracking event for more than 10
      // seconds and more than 300 decode failures have piled up. Anything less returns without
      // changing the counters.
      var difference = TimeSpan.FromSeconds(10);
      var minDecodeFailedEventCount = 300;

      // last tracking event occurred within the defined time interval
      if (DateTime.Now - pen.LastTrackingEventTimeStamp <= difference)
      {
        return;
      }

      // the decode failed count is not high enough, nothing to do
      if (pen.DecodeFailedCnt <= minDecodeFailedEventCount)
      {
        return;
      }

      // After the report the failure counters are cleared, so another report needs more than 300
      // new failures.
      OnPenDecodingErrorOccured?.Invoke(
        pen,
        DPMainController.DP_DecodingStatusType.DP_DECODING_FAILED_NONANOTO_PAPERTYPE_OUTLIER);

      // handling of the error
      pen.StrokeEventCnt = 1L;
      pen.DecodeFailedCnt = 0L;
      pen.NonEvmetixPaperCnt = 0L;
    }

    /// <summary>
    /// Check if the received decoding error count is above a defined count and an error handling method should be initiated.
    /// </summary>
    /// <param name="pen">The state view model of the pen that is affected.</param>
    public void UpdateAndProcessPatternErrors(PenStateViewModel pen)
    {
      // A pattern error is reported only when non-Evmetix paper counts reach half the stroke events
      // (at least 1) and non-Evmetix plus decode failures reach the stroke count minus one. For
      // example, with 10 strokes, 5 non-Evmetix and 4 decode failures: 5 >= 5 and 9 >= 9, so it is
      // reported. With 10 strokes and 4 non-Evmetix, it is not.
      if (pen == null)
      {
        throw new ArgumentNullException(nameof(pen));
      }

      // calculate the relative pen event counts
      var relStrokeEventCount = Math.Max(pen.StrokeEventCnt / 2L, 1L);

      // absolute count of events are lower than relative count of stroke events
      if (pen.NonEvmetixPaperCnt < relStrokeEventCount || pen.NonEvmetixPaperCnt + pen.DecodeFailedCnt < pen.StrokeEventCnt - 1L)
      {
        // nothing to do
        return;
      }

      // segment locked -> hardware or non supported format also supported
      if (OnPenDecodingErrorOccured != null)
      {
        // A locked segment picks the status that also covers hardware or unsupported format.
        // Otherwise the plain non-Evmetix paper status is used.
        if (pen.SegmentLockedFlag)
        {
          OnPenDecodingErrorOccured(pen, DPMainController.DP_DecodingStatusType.DP_DECODING_FAILED_NONANOTO_PAPERTYPE_INCL_HARDWARE_OR_UNSUPPORTED_FORMAT);
        }
        else
        {
          OnPenDecodingErrorOccured(pen, DPMainController.DP_DecodingStatusType.DP_DECODING_FAILED_NONANOTO_PAPERTYPE);
        }
      }

      // The counters and lock flag are cleared even when no handler is subscribed, so every
      // evaluation window starts from zero.
      pen.StrokeEventCnt = 0L;
      pen.DecodeFailedCnt = 0L;
      pen.NonEvmetixPaperCnt = 0L;
      pen.SegmentLockedFlag = false;
    }

    /// <summary>
    /// Connects a pen that is know to the list of connected pens.
    /// </summary>
    /// <param name="pen">The pen state view model that represents the known pen.</param>
    public void ConnectPen(PenStateViewModel pen)
    {
      // not part of the known pens
      if (!KnownPens.Remove(pen))
      {
        // create a new one and save it to the pen config list
        PenConfig config = new PenConfig(pen.PenId, pen.PenName, pen.PenSerial, null);
        // A pen that was not known is persisted right away, so it is already stored before it
        // shows as connected.
        PenFactory.Instance.AddPenConfig(config);
      }

      // The pen is removed from KnownPens before it is added here, so it sits in only one list.
      // Adding it hooks its battery events through ConnectedPens_CollectionChanged.
      ConnectedPens.Add(pen);
      pen.PenConnected = true;
    }

    /// <summary>
    /// Disconnects a pen that is know to the list of connected pens.
    /// </summary>
    /// <param name="pen">The pen state view model that represents the known pen.</param>
    public void DisconnectPen(PenStateViewModel pen)
    {
      // reset battery warning flags
      pen.PenBatteryCritical = false;
      // Battery flags are cleared so a pen that reconnects later does not start with an old
      // warning.
      pen.PenBatteryWarning = false;

      // remove it from the connected pens and add it to the known pens
      pen.PenConnected = false;
      // Removing the pen unhooks its battery handlers. After this, warnings from a known pen are
      // not forwarded.
      ConnectedPens.Remove(pen);
      KnownPens.Add(pen);
    }

    /// <summary>
    /// Registers and unregisters the battery handlers of pens added to or removed from the connected pens.
    /// </summary>
    /// <param name="sender">The collection that changed.</param>
    /// <param name="e">The collection change arguments.</param>
    private void ConnectedPens_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Handlers are removed before new ones are added. On a replace both lists are set and the
      // old pen is unhooked first.
      if (e.OldItems != null)
      {
        foreach (var pen in e.OldItems.Cast<PenStateViewModel>())
        {
          pen.BatteryWarning -= OnPenBatteryWarning;
          pen.BatteryCritical -= OnPenBatteryCritical;
        }
      }

      if (e.NewItems != null)
      {
        foreach (var pen in e.NewItems.Cast<PenStateViewModel>())
        {
          pen.BatteryWarning += OnPenBatteryWarning;
          pen.BatteryCritical += OnPenBatteryCritical;
        }
      }
    }

    /// <summary>
    /// Resets all pen names and generates new ones from scratch.
    /// </summary>
    /// <param name="obj">The command parameter object which is not used.</param>
    private void ExecuteResetAllPenNames(CommandParameterObject obj)
    {
      var configs = SumUpPenConfigs();

      foreach (var c in configs)
      {
        // All names are blanked first so that old generated names do not hold their numbers. Three
        // pens then get "New Pen_1", "New Pen_2" and "New Pen_3" in list order.
        c.Name = string.Empty;
      }

      foreach (var c in configs)
      {
        // Each call sees the names given earlier in this loop, which keeps the generated names
        // distinct.
        c.Name = FindFirstUniqueGeneratedPenName(configs);
      }

      // The configs are new objects built from the view models, so the new names have to be copied
      // back by pen id.
      List<PenStateViewModel> penStateModels = SumUpPenStateModels();
      foreach (var pen in configs)
      {
        var vm = penStateModels.First(p => p.PenId.Equals(pen.Id));
        if (vm != null)
        {
          vm.PenName = pen.Name;
        }
      }

      // The renamed set of known and connected pens is persisted in one call.
      PenFactory.SerializePenConfigs(configs);
    }

    /// <summary>
    /// Switch the Editing mode for a specific pen.
    /// Changes the mode of the pen with the id in the command parameter object.
    /// </summary>
    /// <param name="obj">Command parameter object with the pen id.</param>
    private void ExecuteSetInEditingMode(CommandParameterObject obj)
    {
      PenStateViewModel target = FindPenStateModel(obj.Parameter);
      if (target == null)
      {
        return;
      }

      // Each invocation toggles the mode, so the same command both enters and leaves editing.
      target.IsInEditingMode = !target.IsInEditingMode;
    }

    /// <summary>
    /// Deletes a set of known pen name configs.
    /// Gets the view model of the set by the id stored in the command parameter object.
    /// </summary>
    /// <param name="obj">Command parameter object with the pen id.</param>
    private void ExecuteDeletePairedPen(CommandParameterObject obj)
    {
      var targetPen = FindPenStateModel(obj.Parameter);
      if (targetPen != null)
      {
        KnownPens.Remove(targetPen);
        // The stored list is rebuilt from both collections after the removal, so connected pens
        // stay stored. The search also covers connected pens. For those, Remove leaves KnownPens
        // unchanged, but the configs are still rewritten.
        PenFactory.SerializePenConfigs(SumUpPenConfigs());
      }
    }

    /// <summary>
    /// Deletes all known pen name sets.
    /// </summary>
    /// <param name="obj">Command parameter object which is not used.</param>
    private void ExecuteDeleteAllPairedPens(CommandParameterObject obj)
    {
      // Only known pens are dropped. Connected pens stay in the list and are written back.
      KnownPens.Clear();
      PenFactory.SerializePenConfigs(SumUpPenConfigs());
    }

    /// <summary>
    /// Load the pen name config from the serialized list of pen name configs.
    /// </summary>
    private void LoadPenConfigs()
    {
      // Every stored config starts as a known, disconnected pen. ConnectPen moves it over when the
      // pen connects.
      foreach (var config in PenFactory.Instance.PenConfigs)
      {
        var pen = new PenStateViewModel();
        pen.PenId = config.Id;
        pen.PenName = config.Name;
        pen.PenSerial = config.PenSerial;

        KnownPens.Add(pen);
      }
    }

    /// <summary>
    /// Iterates throught the list of pen configs and tries to find a pen name which does not yet exist.
    /// </summary>
    /// <param name="penConfigs">Reference to the list of pen configs to use.</param>
    /// <returns>The first generated pen name that is not yet used.</returns>
    private string FindFirstUniqueGeneratedPenName(IReadOnlyCollection<PenConfig> penConfigs)
    {
      var index = 1;
      var tmpPenName = InitPenName + index.ToString();
      // Returns the lowest free index. With "New Pen_1" and "New Pen_3" taken, the result is "New
      // Pen_2". Names are compared exactly, so "new pen_2" does not count as taken.
      while (penConfigs.Any(c => c.Name.Equals(tmpPenName)))
      {
        ++index;
        tmpPenName = InitPenName + index.ToString();
      }

      return tmpPenName;
    }

    /// <summary>
    /// Returns a sum list of the known paired pens and the currently connected pens.
    /// </summary>
    /// <returns>Sum list of paired and connected pens.</returns>
    private List<PenConfig> SumUpPenConfigs()
    {
      List<PenConfig> allPenConfigs = new List<PenConfig>();
      List<PenStateViewModel> allPens = SumUpPenStateModels();
      foreach (var pen in allPens)
      {
        allPenConfigs.Add(new PenConfig(pen.PenId, pen.PenName, pen.PenSerial, null));
      }

      return allPenConfigs;
    }

    /// <summary>
    /// Returns a sum list of the known paired pens and the currently connected pens.
    /// </summary>
    /// <returns>Sum list of paired and connected pens.</returns>
    private List<PenStateViewModel> SumUpPenStateModels()
    {
      List<PenStateViewModel> allPens = new List<PenStateViewModel>();
      allPens.AddRange(KnownPens);
      allPens.AddRange(ConnectedPens);
      return allPens;
    }

    /// <summary>
    /// Finds a pen state view model by the id in the parameter.
    /// </summary>
    /// <param name="id">String that represents a long id.</param>
    /// <returns>Null if no pen state view model was found for the given id, otherwise the state view model.</returns>
    private PenStateViewModel FindPenStateModel(string id)
    {
      // A null or non-numeric parameter fails the parse and gives null, so the commands do
      // nothing.
      var result = long.TryParse(id, out long longId);
      if (result)
      {
        // Both known and connected pens are searched, so edit and delete commands also reach
        // connected pens.
        return SumUpPenStateModels().FirstOrDefault(p => p.PenId.Equals(longId));
      }

      return null;
    }

    /// <summary>
    /// Executes the registered battery warning method with the pen parameter.
    /// </summary>
    /// <param name="pen">The pen state view model on which the event occurred.</param>
    private void OnPenBatteryWarning(PenStateViewModel pen)
    {
      // Raised only for pens currently in ConnectedPens, because only those have this handler
      // attached.
      OnBatteryWarning?.Invoke(pen);
    }

    /// <summary>
    /// Executes the registered battery critical method with the pen parameter.
    /// </summary>
    /// <param name="pen">The pen state view model on which the event occurred.</param>
    private void OnPenBatteryCritical(PenStateViewModel pen)
    {
      OnBatteryCritical?.Invoke(pen);
    }
  }
}
