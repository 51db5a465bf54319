using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using System.Windows;
using InputFramework.WPFDevices;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to change the color of a connection.
    /// </summary>
    public class ConnectionColorChangeOperation : Operation, IConnectionOperation
    {

        #region Properties

        /// <summary>
        /// The Connection for wich the color should be changed.
        /// </summary>
        public ItemConnection Connection { get; set; }

        /// <summary>
        /// The ViewModel in which the Connection is being used.
        /// </summary>
        public ViewModel ViewModel { get; private set; }

        /// <summary>
        /// Start color.
        /// </summary>
        public int From { get; set; }

        /// <summary>
        /// End color.
        /// </summary>
        public int To { get; set; }

        /// <summary>
        /// UID of the Connection.
        /// </summary>
        public System.Guid Uid { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// ConnectionColorChangeOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="viewModel">viewModel containing the element</param>
        /// <param name="connection">connection element that was changed</param>
        /// <param name="from">color before the change</param>
        /// <param name="to">color after the change</param>
        public ConnectionColorChangeOperation(InteractingUser owner, ViewModel viewModel, ItemConnection connection, int from, int to)
            : base(owner)
        {
            this.ViewModel = viewModel;
            this.Connection = connection;
            this.OperationType = "Element";
            this.From = from;
            this.To = to;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// The inverse operation 
        /// </summary>
        /// <returns>The inverse operation</returns>
        public override Operation Inverse()
        {
            // The inverse gets the same Connection object, so undo and redo both act on one
            // instance. Only the two colour values are swapped.
            return new ConnectionColorChangeOperation((InteractingUser)Owner, ViewModel, this.Connection, this.To, this.From)
            {
                ID = ID, 
                History = History, 
                IsInverse = true
            };
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public override void Execute()
        {
            // The int is written to ColorID exactly as stored. No range check is made here.
            this.Connection.ColorID = this.To;
        }

        /// <summary>
        /// Clones this operation
        /// </summary>
        /// <returns>A clone of this operation</returns>
        public override object Clone()
        {
            // The clone shares the Connection, so executing the clone recolours the same
            // connection.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetBounds()"/>
        /// </summary>
        /// <returns></returns>
        public override Rect OnGetBounds()
        {
            // Both end items are looked up again on each call, so the bounds follow where the
            // items are now, not where they were when the colour changed.
            ContentItem origin = this.ViewModel.GetContentItemByGUID(this.Connection.OriginGUID, true, true);
            ContentItem target = this.ViewModel.GetContentItemByGUID(this.Connection.TargetGUID, true, true);

            // If either end item can no longer be found, the base bounds are used.
            if (origin == null || target == null)
                return base.OnGetBounds();

            // Rect is a value type, so Union below changes only this local copy. For example,
            // origin (0,0,10,10) joined with target (20,5,10,10) gives (0,0,30,15).
            Rect bounds = new Rect(origin.Bounds.TopLeft, origin.Bounds.BottomRight);

            bounds.Union(target.Bounds);

            return bounds;
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetConvexHull()"/>
        /// </summary>
        /// <returns></returns>
        public override PolygonRegion OnGetConvexHull()
        {
            // The hull is the single rectangle spanning both end items, not the shape of the link.
            return new PolygonRegion(this.GetBounds());
        }

        /// <summary>
        /// ToString method
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            string depStr = "";
            if (DependentOn != null)
            {
                depStr = DependentOn.ID.ToString();
            }
            return base.ToString() + " Connection[" + this.Connection + "] DependentOn[" + depStr + "] From [" + From.ToString() + "] To [" + this.To.ToString() + "]";
        }

        #endregion
    }
}
