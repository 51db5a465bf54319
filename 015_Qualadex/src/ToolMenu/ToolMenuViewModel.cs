using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Input.Tools;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.UndoRedo;
using Qualadex.Utilities;

namespace Qualadex.ToolMenu
{
    /// <summary>
    /// State and commands of one user's tool menu: the active tool preset and pen colour of the
    /// user's ink devices, and undo/redo in the user's region.
    /// </summary>
    public class ToolMenuViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Presets by name: the tool command parameter ("Tool[,Property,Value]") each one sends.
        /// </summary>
        private static readonly Dictionary<string, string> Presets = new Dictionary<string, string>
        {
            { "CurrentPenPreset", "PenTool" },
            { "ThinPenPreset", "PenTool,BrushDimensionInPercent,0.2" },
            { "ThickPenPreset", "PenTool,BrushDimensionInPercent,0.8" },
            { "CurrentEraserPreset", "ErasePointTool" },
            { "CurrentSelectPreset", "SelectTool" },
        };

        private readonly HistoryManager _historyManager;
        private readonly InkInputManager _inkInputManager;
        private string _currentPreset = "CurrentPenPreset";
        private SolidColorBrush _currentPenBrush;

        public ToolMenuViewModel(InteractingUser user, HistoryManager historyManager, InkInputManager inkInputManager)
        {
            User = user;
            _historyManager = historyManager;
            _inkInputManager = inkInputManager;

            _currentPenBrush = InputDeviceColorScheme.Instance.Get(user) as SolidColorBrush ?? new SolidColorBrush(Colors.Black);

            UnDo = new DelegateCommand(OnUnDo, CanUnDo);
            ChangePresetCommand = new DelegateCommand(p => ChangePreset(p.Parameter));
            ChangeColorCommand = new DelegateCommand(p => ChangeColor(p.Parameter));

            _historyManager.CanUndoChanged += OnCanUndoRedoChanged;
            _historyManager.CanRedoChanged += OnCanUndoRedoChanged;

            // The user's devices draw in the user's colour: those known now and those added later.
            _inkInputManager.DeviceAdded += OnInkDeviceAdded;
            ChangePreset(CurrentPreset);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public InteractingUser User { get; }

        /// <summary>
        /// Undo or redo in the user's region; the parameter is "Undo" or "Redo".
        /// </summary>
        public DelegateCommand UnDo { get; }

        /// <summary>
        /// Activates the preset named by the parameter (see ChangePreset).
        /// </summary>
        public DelegateCommand ChangePresetCommand { get; }

        /// <summary>
        /// Sets the pen colour given as parameter ("#AARRGGBB").
        /// </summary>
        public DelegateCommand ChangeColorCommand { get; }

        public string CurrentPreset
        {
            get { return _currentPreset; }
            private set
            {
                _currentPreset = value;
                OnPropertyChanged();
            }
        }

        public SolidColorBrush CurrentPenBrush
        {
            get { return _currentPenBrush; }
            private set
            {
                _currentPenBrush = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Activates a preset on the user's ink devices: CurrentPenPreset, ThinPenPreset,
        /// ThickPenPreset (pen in the current colour), CurrentEraserPreset, CurrentSelectPreset.
        /// Unknown names are ignored.
        /// </summary>
        public void ChangePreset(string preset)
        {
            string command;
            if (preset == null || !Presets.TryGetValue(preset, out command))
            {
                return;
            }

            SendToolCommand(command);
            if (command.StartsWith("PenTool"))
            {
                SendToolCommand("PenTool,Color," + CurrentPenBrush.Color);
            }
            CurrentPreset = preset;
        }

        /// <summary>
        /// Sets the pen colour of the user's devices and activates the pen.
        /// </summary>
        public void ChangeColor(string color)
        {
            if (string.IsNullOrEmpty(color))
            {
                return;
            }

            CurrentPenBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            SendToolCommand("PenTool,Color," + CurrentPenBrush.Color);
            CurrentPreset = "CurrentPenPreset";
        }

        /// <summary>
        /// Runs the ink manager's tool command for each ink device of the user.
        /// </summary>
        private void SendToolCommand(string parameter)
        {
            foreach (InkInputDevice device in _inkInputManager.Devices.Where(d => d.Device.User == User).ToList())
            {
                CommandHelper.ExecuteCommand(_inkInputManager.CommandDataContext.ToolPropertyChangeCommand, parameter: new CommandParameterObject(device.Device, parameter));
            }
        }

        private void OnUnDo(CommandParameterObject parameter)
        {
            if (parameter.Parameter == "Undo")
            {
                _historyManager.Undo(User);
            }
            else if (parameter.Parameter == "Redo")
            {
                _historyManager.Redo(User);
            }
        }

        private bool CanUnDo(CommandParameterObject parameter)
        {
            if (parameter.Parameter == "Undo")
            {
                return _historyManager.CanUndo(User);
            }
            if (parameter.Parameter == "Redo")
            {
                return _historyManager.CanRedo(User);
            }
            return false;
        }

        private void OnInkDeviceAdded(object sender, InputDeviceHandlerEventArgs e)
        {
            if (e.Device.Device.User == User)
            {
                ChangePreset(CurrentPreset);
            }
        }

        private void OnCanUndoRedoChanged(object sender, EventArgs e)
        {
            UnDo.RaiseCanExecuteChanged();
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
