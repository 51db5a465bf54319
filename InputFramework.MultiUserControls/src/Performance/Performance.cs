using System;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities;

namespace InputFramework.MultiUserControls.Performance
{
    /// <summary>
    /// Base of an app's performance measures: bindable counters of the process (frame rate, CPU
    /// share over the cores used, working set, managed memory), sampled once a second while
    /// IsCalculatingPerformanceMeasures is on. An app derives its own counters and raises their
    /// changes through OnPropertyChanged.
    /// </summary>
    public class Performance : BindableObject, IDisposable
    {
        private readonly DispatcherTimer _timer;
        private readonly Process _process = Process.GetCurrentProcess();
        private bool _isCalculating;
        private int _frames;
        private TimeSpan _lastProcessorTime;
        private DateTime _lastSample;
        private double _framerate;
        private double _cpu;
        private long _ram;
        private long _memoryAllocated;

        public Performance(InkInputManager inkInputManager)
        {
            InkInputManager = inkInputManager;
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += (_, __) => Sample();
        }

        /// <summary>
        /// The number of processor cores the CPU share is measured against.
        /// </summary>
        public int UsedCores { get; set; } = Environment.ProcessorCount;

        /// <summary>
        /// While true the measures are sampled once a second; switching it off stops sampling.
        /// </summary>
        public bool IsCalculatingPerformanceMeasures
        {
            get { return _isCalculating; }
            set
            {
                if (_isCalculating == value)
                {
                    return;
                }

                _isCalculating = value;
                if (value)
                {
                    _frames = 0;
                    _process.Refresh();
                    _lastProcessorTime = _process.TotalProcessorTime;
                    _lastSample = DateTime.UtcNow;
                    CompositionTarget.Rendering += OnRendering;
                    _timer.Start();
                }
                else
                {
                    _timer.Stop();
                    CompositionTarget.Rendering -= OnRendering;
                }
                OnPropertyChanged(nameof(IsCalculatingPerformanceMeasures));
            }
        }

        /// <summary>
        /// Frames rendered per second.
        /// </summary>
        public double Framerate
        {
            get { return _framerate; }
            private set { _framerate = value; OnPropertyChanged(nameof(Framerate)); }
        }

        /// <summary>
        /// The process's share of the used cores in percent.
        /// </summary>
        public double CPU
        {
            get { return _cpu; }
            private set { _cpu = value; OnPropertyChanged(nameof(CPU)); }
        }

        /// <summary>
        /// The process's working set in bytes.
        /// </summary>
        public long RAM
        {
            get { return _ram; }
            private set { _ram = value; OnPropertyChanged(nameof(RAM)); }
        }

        /// <summary>
        /// The managed memory in use in bytes.
        /// </summary>
        public long MemoryAllocated
        {
            get { return _memoryAllocated; }
            private set { _memoryAllocated = value; OnPropertyChanged(nameof(MemoryAllocated)); }
        }

        /// <summary>
        /// The ink input the measures are taken of.
        /// </summary>
        protected InkInputManager InkInputManager { get; }

        public void Dispose()
        {
            IsCalculatingPerformanceMeasures = false;
            _process.Dispose();
        }

        private void OnRendering(object sender, EventArgs e)
        {
            _frames++;
        }

        /// <summary>
        /// Takes the measures once a second while calculating; an app's own counters are added here.
        /// </summary>
        protected virtual void Sample()
        {
            DateTime now = DateTime.UtcNow;
            double seconds = (now - _lastSample).TotalSeconds;
            if (seconds <= 0)
            {
                return;
            }

            _process.Refresh();
            TimeSpan processorTime = _process.TotalProcessorTime;
            Framerate = _frames / seconds;
            CPU = (processorTime - _lastProcessorTime).TotalSeconds / seconds / Math.Max(1, UsedCores) * 100;
            RAM = _process.WorkingSet64;
            MemoryAllocated = GC.GetTotalMemory(false);

            _frames = 0;
            _lastProcessorTime = processorTime;
            _lastSample = now;
        }
    }
}
