/*
 * A lazily created, process-wide timer that raises TimerTick about 30 times per second on the
 * dispatcher thread, passing the time since the previous tick. The instance starts ticking as soon
 * as Instance is first read. Dispose only stops the clock, and Instance still returns the same
 * stopped object afterwards.
 */
using System;
using System.Windows.Threading;

namespace Pinboard.Utilities
{
    public class GlobalTimer
    {
        static GlobalTimer _instance = null;
        DispatcherTimer _clock;
        DateTime _prevTimeStamp;
        double TARGET_FPS = 30;

        public static GlobalTimer Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GlobalTimer();
                }

                return _instance;
            }
        }

        private GlobalTimer()
        {
            _clock = new DispatcherTimer();
            // 1000 / 30 gives an interval of about 33.3 ms, computed in double because TARGET_FPS
            // is a double.
            _clock.Interval = TimeSpan.FromMilliseconds(1000 / TARGET_FPS);
            _clock.Start();
            _clock.Tick += OnClockTick;

            _prevTimeStamp = DateTime.Now;
        }

        public void Dispose()
        {
            _clock.Stop();
        }

        void OnClockTick(object sender, EventArgs e)
        {
            // Reports measured wall-clock time, so a late tick passes the longer gap; the first
            // tick measures from construction.
            RaiseTimerTickEvent(DateTime.Now - _prevTimeStamp);

            _prevTimeStamp = DateTime.Now;
        }

        public class ElapsedTimeEventArgs
        {
            public TimeSpan ElapsedTime { get; set; }
        }

        public delegate void OnTimerTickEvent(object sender, ElapsedTimeEventArgs e);
        public event OnTimerTickEvent TimerTick;

        private void RaiseTimerTickEvent(TimeSpan elapsedTime)
        {
            if (TimerTick != null)
            {
                TimerTick(this, new ElapsedTimeEventArgs
                {
                    ElapsedTime = elapsedTime
                });
            }
        }
    }
}
