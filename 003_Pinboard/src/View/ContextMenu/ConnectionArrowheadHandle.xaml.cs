/*
 * Provides a touch context-menu handle that lets the user pick an arrowhead for one end of a
 * connection. The constructor wires a DelegateCommand to the skid menu, preselects the current
 * arrowhead, and subscribes to load and touch events. Once the control is loaded, the menu opens
 * itself. Choosing an item runs the command, which reports telemetry and raises ArrowHeadChange
 * with the item's name and the end this handle serves. When the menu closes, through Close or
 * because the skid menu reports it closed, ContextMenuCollapsing is raised so the owner can
 * dismiss the handle.
 */
namespace Pinboard.View.ContextMenu
{
    using System;
    using System.Linq;
    using System.Windows;

    using InputFramework.MultiUserControls.Utilities;
    using InputFramework.WPFDevices;
    using Pinboard.Utilities;

    public partial class ConnectionArrowheadHandle : IConnectionHandle
    {
        #region Fields

        /// <summary>
        /// Fixed at construction and copied into every ArrowHeadChange event, so listeners know
        /// whether the origin end or the target end changed.
        /// </summary>
        private bool _origin;

        private DelegateCommand _cmdArrowheadChange;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Constructs a handle for a connection that allows to change the arrowhead at either its origin or destination
        /// </summary>
        /// <param name="initialArrowHead">determines the initial arrowhead</param>
        /// <param name="origin">determines whether this is the handle for the arrowhead of the connection origin or target</param>
        public ConnectionArrowheadHandle(string initialArrowHead, bool origin)
        {
            _origin = origin;

            this.InitializeComponent();

            this.CmdArrowheadChange = new DelegateCommand(null);
            this.CmdArrowheadChange.CanExecuteTargets += this.OnCanExecuteArrowheadChangeCmd;
            this.CmdArrowheadChange.ExecuteTargets += this.OnExecuteArrowheadChangeCmd;
            this.CmdArrowheadChange.ExecuteTargets +=
                _ => { Telemetry.TelemetryHelper.Instance.TrackConnectionContextMenuEvent("ArrowheadChange"); };

            this.uxSkidMenu.Command = this.CmdArrowheadChange;

            // Preselects the skid item whose Value equals the given name. A null name or no match
            // leaves InitialValue unset, and the default below is used instead.
            if (initialArrowHead != null)
            {
                foreach (var item in this.uxSkidMenu.SkidItemsSource)
                {
                    var skidItem = (IconSkidItem)item;
                    if (initialArrowHead.Equals(skidItem.Value))
                    {
                        this.uxSkidMenu.InitialValue = skidItem;
                        break;
                    }
                }
            }

            if (this.uxSkidMenu.InitialValue == null)
            {
                // Falls back to the first IconSkidItem. First throws if the items source holds no
                // IconSkidItem.
                this.uxSkidMenu.InitialValue = this.uxSkidMenu.SkidItemsSource.OfType<IconSkidItem>().First();
            }

            this.uxSkidMenu.SkidClosed += this.OnSkidClosed;

            this.Loaded += this.OnLoaded;
            // Marking these touch events handled keeps them from bubbling to elements beneath the
            // handle.
            this.TouchDown += this.SetToHandled;
            this.TouchUp += this.SetToHandled;
            this.TouchMove += this.SetToHandled;
        }

        #endregion

        #region Events

        public delegate void ArrowHeadChangeEvent(object sender, ChangeArrowheadEventArgs e);

        public delegate void ContextMenuCollapsingEvent(object sender, EventArgs e);

        public event ArrowHeadChangeEvent ArrowHeadChange;

        public event ContextMenuCollapsingEvent ContextMenuCollapsing;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Command for changing the arrowhead
        /// </summary>
        public DelegateCommand CmdArrowheadChange
        {
            get => this._cmdArrowheadChange;
            set => this._cmdArrowheadChange = value;
        }

        #endregion

        #region Public Methods and Operators

        public void Open()
        {
            this.uxSkidMenu.Open();
        }

        public void Close()
        {
            this.uxSkidMenu.Close();
            this.RaiseContextMenuCollapsingEvent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens the menu as soon as the control is loaded, so the user sees the choices without a
        /// further tap.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Open();
        }

        private void OnSkidClosed(object sender, EventArgs e)
        {
            this.RaiseContextMenuCollapsingEvent();
        }

        private void SetToHandled(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private bool OnCanExecuteArrowheadChangeCmd(object arg)
        {
            return true;
        }

        private void OnExecuteArrowheadChangeCmd(CommandParameterObject obj)
        {
            // Parameters that are not an IconSkidItem are ignored. An item whose Value is not a
            // string produces a null ArrowheadName.
            var iconSkidItem = obj.ParameterObject as IconSkidItem;
            if (iconSkidItem != null)
            {
                this.RaiseArrowHeadChangedEvent(iconSkidItem.Value as string);
            }
        }

        private void RaiseArrowHeadChangedEvent(string arrowheadName)
        {
            this.ArrowHeadChange?.Invoke(
                this,
                new ChangeArrowheadEventArgs { ArrowheadName = arrowheadName, Origin = this._origin });
        }

        private void RaiseContextMenuCollapsingEvent()
        {
            this.ContextMenuCollapsing?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
