/*
 * Turns a user's next undo or redo batch into a HistoryStep overlay, hands it to the history
 * manager's adorner, and remembers per user which step is on screen. Each show call replaces that
 * user's previous step, both in the adorner and in the lookup. HideStep removes both, whether it
 * is called directly or when a step's hide timer completes. None of the public calls does anything
 * while the history manager is not activated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using InputFramework;
using InputFramework.WPFDevices;

using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.AnyUndo;

using Qualadex.Utilities;

namespace Qualadex.UndoRedo.Visualization
{
    public class HistoryStepVisualizer
    {
        HistoryManager _historyManager;
        public HistoryStepVisualizer(HistoryManager manager)
        {
            _historyManager = manager;
        }

        // ================ Methods =============== //
        public void ShowUndoStep(InteractingUser device, double hideTimeInSeconds = 0)
        {
            // CreateStepVisualization asserts that NextUndoStep returned a batch. A
            // hideTimeInSeconds of 0 keeps the step on screen until HideStep is called.
            if (_historyManager.IsActivated)
            {
                HistoryStep ui = CreateStepVisualization(device, _historyManager.NextUndoStep(device));
                ui.HideTimeInSeconds = hideTimeInSeconds;
                ui.HideTimeCompleted += new EventHandler(OnHideTimeCompleted);
                _historyManager.HistoryVisualizationAdorner.ShowStep(device, ui);

                // Overwrites any earlier entry for this user, so GetLastHighlightedOperation
                // reports the step now shown.
                if (_lastHighlightedStep.ContainsKey(device))
                    _lastHighlightedStep[device] = ui;
                else
                    _lastHighlightedStep.Add(device, ui);
            }
        }
        public void ShowRedoStep(InteractingUser device, double hideTimeInSeconds = 0)
        {
            if (_historyManager.IsActivated)
            {
                HistoryStep ui = CreateStepVisualization(device, _historyManager.NextRedoStep(device));
                ui.HideTimeInSeconds = hideTimeInSeconds;
                ui.HideTimeCompleted += new EventHandler(OnHideTimeCompleted);
                _historyManager.HistoryVisualizationAdorner.ShowStep(device, ui);

                if (_lastHighlightedStep.ContainsKey(device))
                    _lastHighlightedStep[device] = ui;
                else
                    _lastHighlightedStep.Add(device, ui);
            }
        }

        /// <summary>
        /// Removing a user with no step shown does nothing: the adorner checks for the key first,
        /// and Dictionary.Remove ignores unknown keys.
        /// </summary>
        public void HideStep(InteractingUser device)
        {
            if(_historyManager.IsActivated)
            {
                _historyManager.HistoryVisualizationAdorner.RemoveStep(device);
                _lastHighlightedStep.Remove(device);
            }
        }

        /// <summary>
        /// Gets the BatchOperation associated with the last visible undo command
        /// </summary>
        public BatchOperation GetLastHighlightedOperation(InteractingUser device)
        {
            // Returns null when the user has no step shown, including after the hide timer has
            // removed it.
            if(_lastHighlightedStep.ContainsKey(device))
                return _lastHighlightedStep[device].Operation;

            return null;
        }

        // ================ Utility =============== //
        /// <summary>
        /// Last steps of highlighted operations
        /// </summary>
        private Dictionary<InteractingUser, HistoryStep> _lastHighlightedStep = new Dictionary<InteractingUser, HistoryStep>();

        /// <summary>
        /// Creates a UI element representing the given operation, which is issued by the given user.
        /// </summary>
        private HistoryStep CreateStepVisualization(InteractingUser device, BatchOperation operation)
        {
            // The colour comes from the user's first input device, so all of one user's steps
            // share a colour. StepColor and StepThickness come before Operation in the initializer
            // because drawing happens in Operation's change callback.
            History.Assert(operation != null, "Operation is null");

            // Get the color of that device
            Brush color = InputDeviceColorScheme.Instance.Get(device.Devices.FirstOrDefault());

            // Create the visualization
            HistoryStep ui = new HistoryStep
            {
                Owner = device,
                StepColor = color,
                StepThickness = 2,
                Operation = operation
            };

            // Finally return the result
            return ui;
        }

        /// <summary>
        /// Raised once by the step's timer. The step's Owner says which user's overlay to remove.
        /// </summary>
        private void OnHideTimeCompleted(object sender, EventArgs e)
        {
            HistoryStep step = sender as HistoryStep;
            HideStep(step.Owner);
        }
    }
}
