using System;
using System.Threading;
using System.Windows;
using InputFramework.MultiUserControls.Utilities;

namespace InputFramework.MultiUserControls.AnyUndo
{
    /// <summary>
    /// One recorded change of one owner. Execute applies it, Inverse returns the operation that takes
    /// it back; History.AnyUndo switches between the two and keeps UndoMark.
    /// </summary>
    public abstract class Operation
    {
        private static int _lastId;

        private Rect _bounds = Rect.Empty;

        private PolygonRegion _convexHull;

        /// <summary>
        /// Set when the cached bounds must be computed again by the next GetBounds.
        /// </summary>
        protected internal bool _recalcBounds = true;

        /// <summary>
        /// Set when the cached hull must be computed again by the next GetConvexHull.
        /// </summary>
        protected internal bool _recalcConvexHull = true;

        protected Operation(object owner)
        {
            this.Owner = owner;
            this.ID = Interlocked.Increment(ref _lastId);
            this.AddTime = DateTime.Now;
        }

        public object Owner { get; }

        /// <summary>
        /// Unique per recorded operation; an inverse carries the ID of the operation it reverts.
        /// </summary>
        public int ID { get; set; }

        public DateTime AddTime { get; set; }

        public History History { get; set; }

        public bool IsInverse { get; set; }

        public string OperationType { get; protected set; }

        /// <summary>
        /// An earlier operation on the same object that this one builds on; it must be applied
        /// before this one can be redone.
        /// </summary>
        public Operation DependentOn { get; set; }

        /// <summary>
        /// True while the operation is undone.
        /// </summary>
        public bool UndoMark { get; set; }

        /// <summary>
        /// The operation that reverts this one. The base gives a copy with IsInverse flipped.
        /// </summary>
        public virtual Operation Inverse()
        {
            var inverse = (Operation)Clone();
            inverse.IsInverse = !this.IsInverse;
            return inverse;
        }

        public virtual void Execute()
        {
            History.Fail(GetType().Name + " cannot be executed: it does not override Execute.");
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public virtual Rect OnGetBounds()
        {
            return Rect.Empty;
        }

        public virtual PolygonRegion OnGetConvexHull()
        {
            return new PolygonRegion(GetBounds());
        }

        public Rect GetBounds()
        {
            if (_recalcBounds)
            {
                _bounds = OnGetBounds();
                _recalcBounds = false;
            }
            return _bounds;
        }

        public PolygonRegion GetConvexHull()
        {
            if (_recalcConvexHull || _convexHull == null)
            {
                _convexHull = OnGetConvexHull();
                _recalcConvexHull = false;
            }
            return _convexHull;
        }

        public override string ToString()
        {
            return GetType().Name + " ID[" + ID + "] Owner[" + Owner + "] Type[" + OperationType + "] Inverse[" + IsInverse + "] Undone[" + UndoMark + "]";
        }
    }
}
