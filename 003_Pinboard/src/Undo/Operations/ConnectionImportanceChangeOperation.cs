using System;
using System.Linq;
using InputFramework.MultiUserControls.AnyUndo;
using Pinboard.DataModel;
using System.Windows;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to change the importance of a connection.
    /// </summary>
    public class ConnectionImportanceChangeOperation : Operation, IConnectionOperation
    {
        #region Properties
        /// <summary>
        /// The Connection for wich the importance should be changed.
        /// </summary>
        public ItemConnection Connection { get; set; }

        /// <summary>
        /// The ViewModel in which the Connection is being used.
        /// </summary>
        public ViewModel ViewModel { get; private set; }

        /// <summary>
        /// Start importance.
        /// </summary>
        public int From { get; set; }

        /// <summary>
        /// End importance.
        /// </summary>
        public int To { get; set; }

        /// <summary>
        /// UID of the Connection.
        /// </summary>
        public System.Guid Uid { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// ConnectionImportanceChangeOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="viewModel">viewModel containing the element</param>
        /// <param name="connection">connection element that was changed</param>
        /// <param name="from">importance before the change</param>
        /// <param name="to">importance after the change</param>
        public ConnectionImportanceChangeOperation(InteractingUser owner, ViewModel viewModel, ItemConnection connection, int from, int to)
            : base(owner)
        {
            // Importance values are plain ints, and they are kept exactly as passed in.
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
            // From and To are swapped on the same Connection object. An importance change from 1
            // to 3 inverts to one from 3 to 1.
            return new ConnectionImportanceChangeOperation((InteractingUser)Owner, ViewModel, this.Connection, this.To, this.From)
            {
                ID = ID, 
                History = History, 
                IsInverse = true
            };
        }

        /// <summary>
        /// Executes the operation
        /// </summary>
        public override void Execute()
        {
            // The importance is written to StyleID, so From and To are StyleID values. No range
            // check is made here.
            this.Connection.StyleID = this.To;
        }

        /// <summary>
        /// Clones this operation
        /// </summary>
        /// <returns>A clone of this operation</returns>
        public override object Clone()
        {
            // The clone is shallow, so it shares the Connection and executing it changes the same
            // link.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetBounds()"/>
        /// </summary>
        /// <returns></returns>
        public override Rect OnGetBounds()
        {
            // The end items are looked up again on every call, so the region tracks their current
            // positions.
            ContentItem origin = this.ViewModel.GetContentItemByGUID(this.Connection.OriginGUID, true, true);
            ContentItem target = this.ViewModel.GetContentItemByGUID(this.Connection.TargetGUID, true, true);

            // When either end item is missing, the base bounds are used.
            if (origin == null || target == null)
                return base.OnGetBounds();

            // The result starts as a local copy of the origin bounds. Union then grows it to also
            // cover the target, e.g. (0,0,10,10) and (20,5,10,10) give (0,0,30,15).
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
            // The hull is the rectangle spanning both end items.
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
