using System;
using System.Windows;

namespace InputFramework.WPFDevices
{
    /// <summary>
    /// Moves a value (a Rect, Point or double) smoothly toward a target that may change at any
    /// time: the remaining distance shrinks exponentially with the time since the last reading,
    /// the smoothing time being the time constant (after it about 63 % of the way is done).
    /// </summary>
    public class Smoother
    {
        private readonly int _smoothingTimeMs;
        private readonly double _targetReachedThreshold;
        private object _value;
        private DateTime _lastTime;

        /// <param name="startTime">When the value was at <paramref name="initialValue"/>.</param>
        /// <param name="initialValue">Start value, also the first target.</param>
        /// <param name="smoothingTimeMs">Time constant of the motion in milliseconds; 0 or less jumps.</param>
        /// <param name="targetReachedThreshold">Largest remaining difference (per coordinate) that counts as reached.</param>
        public Smoother(DateTime startTime, object initialValue, int smoothingTimeMs, double targetReachedThreshold)
        {
            _lastTime = startTime;
            _value = initialValue;
            this.TargetValue = initialValue;
            _smoothingTimeMs = smoothingTimeMs;
            _targetReachedThreshold = targetReachedThreshold;
        }

        public object TargetValue { get; set; }

        /// <summary>The value now, moved toward the target for the time since the last reading.</summary>
        public object SmoothedValue
        {
            get { return this.GetSmoothedValue(DateTime.Now); }
        }

        /// <summary>Jumps to the target: the motion ends there.</summary>
        public void Stop()
        {
            _value = this.TargetValue;
            _lastTime = DateTime.Now;
        }

        /// <summary>Restarts the time base, so the motion goes on from the current value without a jump.</summary>
        public void ResetTime()
        {
            _lastTime = DateTime.Now;
        }

        public bool TargetReached()
        {
            return Distance(_value, this.TargetValue) <= _targetReachedThreshold;
        }

        internal object GetSmoothedValue(DateTime now)
        {
            double elapsedMs = (now - _lastTime).TotalMilliseconds;
            if (elapsedMs > 0d)
            {
                double fraction = _smoothingTimeMs <= 0 ? 1d : 1d - Math.Exp(-elapsedMs / _smoothingTimeMs);
                _value = Interpolate(_value, this.TargetValue, fraction);
                _lastTime = now;
            }
            return _value;
        }

        private static object Interpolate(object from, object to, double fraction)
        {
            switch (to)
            {
                case Rect target when from is Rect current && !current.IsEmpty && !target.IsEmpty:
                    return new Rect(
                        Lerp(current.X, target.X, fraction),
                        Lerp(current.Y, target.Y, fraction),
                        Lerp(current.Width, target.Width, fraction),
                        Lerp(current.Height, target.Height, fraction));
                case Point target when from is Point current:
                    return new Point(Lerp(current.X, target.X, fraction), Lerp(current.Y, target.Y, fraction));
                case double target when from is double current:
                    return Lerp(current, target, fraction);
                default:
                    // Values that cannot be interpolated (e.g. an empty Rect) are taken over at once.
                    return to;
            }
        }

        private static double Distance(object from, object to)
        {
            switch (to)
            {
                case Rect target when from is Rect current && !current.IsEmpty && !target.IsEmpty:
                    return Math.Max(
                        Math.Max(Math.Abs(target.X - current.X), Math.Abs(target.Y - current.Y)),
                        Math.Max(Math.Abs(target.Width - current.Width), Math.Abs(target.Height - current.Height)));
                case Point target when from is Point current:
                    return Math.Max(Math.Abs(target.X - current.X), Math.Abs(target.Y - current.Y));
                case double target when from is double current:
                    return Math.Abs(target - current);
                default:
                    return Equals(from, to) ? 0d : double.PositiveInfinity;
            }
        }

        private static double Lerp(double from, double to, double fraction)
        {
            return from + (to - from) * fraction;
        }
    }
}
