using System;
using System.Collections.Generic;
using System.Windows.Input;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Ink.Tools;
using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Ink
{
    /// <summary>
    /// One input device (pen, mouse or touch contact) as the ink engine sees it: its tools (one
    /// instance of each tool type, created on first use), the active tool that gets the device's
    /// down/move/up, and the canvas its current or last stroke went to.
    /// </summary>
    public class InkInputDevice : InputHandlerBase
    {
        private readonly Dictionary<Type, ToolBase> _tools = new Dictionary<Type, ToolBase>();
        private ToolBase _activeTool;
        private ToolBase _toolBeforeTemporaryActivation;

        public InkInputDevice(InkInputManager manager, WPFTouchPointDevice device)
            : base(device)
        {
            this.Manager = manager;
            this._activeTool = this.GetTool(typeof(PenTool));
        }

        public InkInputManager Manager { get; }

        /// <summary>
        /// The tool that handles the device's input. Switching cancels what the previous tool was
        /// doing.
        /// </summary>
        public ToolBase ActiveTool
        {
            get { return this._activeTool; }
            set
            {
                if (value == null || value == this._activeTool)
                {
                    return;
                }

                this._activeTool.CancelAction();
                this._activeTool = value;
            }
        }

        /// <summary>
        /// The ink canvas the device went down on last.
        /// </summary>
        public InkCanvas PrimaryInkCanvas { get; internal set; }

        /// <summary>
        /// This device's instance of the given tool type (a ToolBase with a constructor taking the
        /// device).
        /// </summary>
        public ToolBase GetTool(Type toolType)
        {
            if (!this._tools.TryGetValue(toolType, out ToolBase tool))
            {
                tool = (ToolBase)Activator.CreateInstance(toolType, this);
                this._tools.Add(toolType, tool);
            }

            return tool;
        }

        /// <summary>
        /// Makes the tool of the given type active until the device's next up (or a cancel),
        /// then the previous tool is active again. Returns the activated tool.
        /// </summary>
        public ToolBase TemporaryActivateTool(Type toolType)
        {
            ToolBase tool = this.GetTool(toolType);
            if (tool != this._activeTool)
            {
                if (this._toolBeforeTemporaryActivation == null)
                {
                    this._toolBeforeTemporaryActivation = this._activeTool;
                }

                this.ActiveTool = tool;
            }

            return tool;
        }

        internal void HandleDown(InkCanvas canvas, TouchEventArgs e)
        {
            this.PrimaryInkCanvas = canvas;
            this.IsDown = true;
            this._activeTool.OnDown(canvas, e);
        }

        internal void HandleMove(InkCanvas canvas, TouchEventArgs e)
        {
            if (this.IsDown)
            {
                this._activeTool.OnMove(canvas, e);
            }
        }

        internal void HandleUp(InkCanvas canvas, TouchEventArgs e)
        {
            if (this.IsDown)
            {
                this.IsDown = false;
                this._activeTool.OnUp(canvas, e);
            }

            this.EndTemporaryActivation();
        }

        internal void HandleCancel()
        {
            this.IsDown = false;
            this._activeTool.CancelAction();
            this.EndTemporaryActivation();
        }

        private void EndTemporaryActivation()
        {
            if (this._toolBeforeTemporaryActivation != null)
            {
                ToolBase previous = this._toolBeforeTemporaryActivation;
                this._toolBeforeTemporaryActivation = null;
                this._activeTool = previous;
            }
        }
    }
}
