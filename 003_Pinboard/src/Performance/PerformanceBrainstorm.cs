/*
 * Collects board statistics for the performance display by extending the input framework's
 * Performance with counts of strokes, points, items, groups, connections, connected users and undo
 * history entries. Each count is a property that raises change notification, so it can be bound.
 * Sample runs the base sampling first, then recomputes every count from the active data model, the
 * ink input manager and the history manager. Setting Logging either creates a CSV logger for a
 * fixed list of measure names or drops it.
 */
using System;
using System.Linq;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Performance;
using Pinboard.DataModel;
using Pinboard.Undo;

namespace Pinboard.Performance
{
    public class PerformanceBrainstorm : InputFramework.MultiUserControls.Performance.Performance
    {
        /// <summary>
        /// The three managers supply the values read in Sample; the ink manager is also passed to
        /// the base constructor.
        /// </summary>
        private readonly InkInputManager _inkInputManager;
        private readonly ViewModelManager _viewModelManager;
        private readonly HistoryManager _historyManager;

        private int _strokeCount;

        private int _pointCount;
        private int _inkItems;
        private int _mediaItems;
        private int _groups;
        private int _connections;
        private int _connectedUsers;
        private int _undoBatchOperations;
        private int _undoOperations;
        private bool _logging;
        private PerformanceCsvLogging _logger;

        public PerformanceBrainstorm(InkInputManager inkInputManager, ViewModelManager viewModelManager, HistoryManager historyManager)
            : base(inkInputManager)
        {
            _inkInputManager = inkInputManager;
            _viewModelManager = viewModelManager;
            _historyManager = historyManager;
        }

        #region Public properties to be displayed

        /// <summary>
        /// The setter always notifies and then rebuilds the logger, so each set to true makes a new
        /// logger with a freshly timestamped file name.
        /// </summary>
        public bool Logging
        {
            get { return _logging; }
            set
            {
                _logging = value;
                OnPropertyChanged("Logging");
                InitLogging();
            }
        }

        /// <summary>
        /// These counters are overwritten on every Sample, and each setter raises PropertyChanged
        /// even when the value is unchanged.
        /// </summary>
        public int StrokeCount
        {
            get { return _strokeCount; }
            set
            {
                _strokeCount = value;
                OnPropertyChanged("StrokeCount");
            }
        }

        public int PointCount
        {
            get { return _pointCount; }
            set
            {
                _pointCount = value;
                OnPropertyChanged("PointCount");
            }
        }


        public int InkItems
        {
            get { return _inkItems; }
            set
            {
                _inkItems = value;
                OnPropertyChanged("InkItems");
            }
        }

        public int MediaItems
        {
            get { return _mediaItems; }
            set
            {
                _mediaItems = value;
                OnPropertyChanged("MediaItems");
            }
        }

        public int Groups
        {
            get { return _groups; }
            set
            {
                _groups = value;
                OnPropertyChanged("Groups");
            }
        }

        public int Connections
        {
            get { return _connections; }
            set
            {
                _connections = value;
                OnPropertyChanged("Connections");
            }
        }

        public int ConnectedUsers
        {
            get { return _connectedUsers; }
            set
            {
                _connectedUsers = value;
                OnPropertyChanged("ConnectedUsers");
            }
        }

        public int UndoBatchOperations
        {
            get { return _undoBatchOperations; }
            set
            {
                _undoBatchOperations = value;
                OnPropertyChanged("UndoBatchOperations");
            }
        }

        public int UndoOperations
        {
            get { return _undoOperations; }
            set
            {
                _undoOperations = value;
                OnPropertyChanged("UndoOperations");
            }
        }

        #endregion Public properties to be displayed

        /// <summary>
        /// Counts what is on the board (group members included), the ink devices and the undo history.
        /// </summary>
        protected override void Sample()
        {
            base.Sample();
            // Materialized once, so every count below is taken from the same snapshot of items.
            var items = _viewModelManager.ActiveDataModel.Items.EnumerateAllItems().ToList();
            var inkItems = items.OfType<InkItem>().ToList();
            // Flattens the strokes of all ink items; two ink items with 3 and 2 strokes give
            // StrokeCount 5, and PointCount adds up their stylus points.
            var strokes = inkItems.SelectMany(item => item.StrokeCollection).ToList();
            StrokeCount = strokes.Count;
            PointCount = strokes.Sum(stroke => stroke.StylusPoints.Count);
            InkItems = inkItems.Count;
            // Anything that is neither ink nor an ItemStack counts as media; stacks are counted
            // separately as groups, and their members count by their own type.
            MediaItems = items.Count(item => !(item is InkItem) && !(item is ItemStack));
            Groups = items.OfType<ItemStack>().Count();
            Connections = _viewModelManager.ActiveDataModel.Connections.Count;
            // One connected user per device known to the ink input manager.
            ConnectedUsers = _inkInputManager.Devices.Count();
            // Batch and single undo entries come from two separate history lists.
            UndoBatchOperations = _historyManager.History.BatchOperationHistory.Count;
            UndoOperations = _historyManager.History.OperationHistory.Count;
        }

        private void InitLogging()
        {
            if (Logging)
            {
                // The file name is built from the local time down to the second in 12-hour "hh"
                // format with no AM/PM, and columns are separated by ";".
                _logger = new PerformanceCsvLogging(App.LogDir + "\\pinboard_performance_"
                                                           + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss") + ".csv", ";");
                // These names fix the measures the logger knows, and the first nine match this
                // class's property names.
                _logger.RegisterPerformanceMeasures(new[] {
                            "StrokeCount", "PointCount",
                            "InkItems", "MediaItems", "Connections", "Groups",
                            "UndoBatchOperations", "UndoOperations", "ConnectedUsers",
                            "Op Duration", "Op Lag", "Ops queued", "Last User",
                            "Framerate", "CPU", "RAM", "Memory alloc.", "Memory free"
                            
                        });
            }
            else
            {
                // Turning logging off only drops the logger reference.
                _logger = null;
            }
        }

    }
}
