using System;
using System.Linq;
using InputFramework.MultiUserControls.AnyUndo;
using Pinboard.DataModel;
using System.Windows;
using System.Windows.Controls;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to add a connection.
    /// </summary>
    public class ConnectionAddOperation : InsertOperation, IConnectionOperation
    {
        #region Properties
        /// <summary>
        /// The ViewModel in which the Connection is being used.
        /// </summary>
        public ViewModel ViewModel { get; private set; }

        /// <summary>
        /// The Connection to be added.
        /// </summary>
        public ItemConnection Connection { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// ConnectionAddOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="viewModel">viewModel containing the element</param>
        /// <param name="index">the index in the collection</param>
        /// <param name="itemConnection">the connection to be added</param>
        public ConnectionAddOperation(InteractingUser owner, ViewModel viewModel, int index, ItemConnection itemConnection)
            : base(owner, index)
        {
            this.ViewModel = viewModel;
            this.Connection = itemConnection;
            this.OperationType = "Element";
        }
        #endregion

        #region Overrides
        /// <summary>
        /// The inverse operation 
        /// </summary>
        /// <returns>The inverse operation</returns>
        public override InputFramework.MultiUserControls.AnyUndo.Operation Inverse()
        {
            // The same Connection object goes to the inverse, so its Remove targets the object
            // this operation added.
            return new ConnectionDeleteOperation((InteractingUser)Owner, this.ViewModel, this.Index, this.Connection) { ID = ID, History = this.History, OriginalIndex = this.OriginalIndex, IsInverse = true };
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public override void Execute()
        {
            // Both end items must still exist, because a link to a missing item is refused.
            ContentItem origin = this.ViewModel.GetContentItemByGUID(this.Connection.OriginGUID, true, true);
            ContentItem target = this.ViewModel.GetContentItemByGUID(this.Connection.TargetGUID, true, true);

            if (origin == null || target == null)
            {
                // Nothing is added on failure. The message shows both GUIDs, each followed by True
                // or False for whether it was found.
                InputFramework.MultiUserControls.AnyUndo.History.Fail(string.Format("ConnectionAddOperation: Cannot execute operation since one of the source content items is not available. Origin = {0} ({1}), Target = {2} ({3})", 
                    this.Connection.OriginGUID, (origin != null), this.Connection.TargetGUID, (target != null)));
                return;
            }

            // The Connection instance itself is added, not a copy as for content items.
            this.ViewModel.DataModel.Connections.Add(this.Connection);
        }

        /// <summary>
        /// Clones this operation
        /// </summary>
        /// <returns>A clone of this operation</returns>
        public override object Clone()
        {
            // The clone is shallow, so it shares the Connection and the ViewModel.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetBounds()"/>
        /// </summary>
        /// <returns></returns>
        public override Rect OnGetBounds()
        {
            // The end items are looked up again, so the region covers where they are now.
            ContentItem origin = this.ViewModel.GetContentItemByGUID(this.Connection.OriginGUID, true, true);
            ContentItem target = this.ViewModel.GetContentItemByGUID(this.Connection.TargetGUID, true, true);

            // If an end item is missing, the base bounds are used.
            if (origin == null || target == null)
                return base.OnGetBounds();

            // The result is a local copy of the origin bounds, widened by Union to cover the
            // target as well.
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
            return base.ToString() + " Connection[" + this.Connection + "] DependentOn[" + depStr + "]";
        }

        #endregion 
    }
}
