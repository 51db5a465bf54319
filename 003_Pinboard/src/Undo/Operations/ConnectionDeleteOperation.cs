using System;
using System.Collections.Generic;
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
    /// Represents an operation to delete a connection.
    /// </summary>
    public class ConnectionDeleteOperation : DeleteOperation, IConnectionOperation
    {
        #region Properties
        /// <summary>
        /// The ViewModel in which the Connection is being used.
        /// </summary>
        public ViewModel ViewModel { get; private set; }

        /// <summary>
        /// The Connection that should be deleted.
        /// </summary>
        public ItemConnection Connection { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// ConnectionDeleteOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="viewModel">viewModel containing the element</param>
        /// <param name="index">the index in the collection</param>
        /// <param name="itemConnection">the connection to be deleted</param>
        public ConnectionDeleteOperation(InteractingUser owner, ViewModel viewModel, int index, ItemConnection itemConnection)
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
            // The inverse re-adds the same Connection object. It will refuse to do so if either
            // end item has gone by then.
            return new ConnectionAddOperation((InteractingUser)Owner, this.ViewModel, this.Index, this.Connection) { ID = ID, History = this.History, OriginalIndex = this.OriginalIndex, IsInverse = true };
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public override void Execute()
        {
            // Unlike the add, no end items are checked, so the link can be removed even after its
            // items have gone.
            this.ViewModel.DataModel.Connections.Remove(this.Connection);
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
            // The bounds cover both end items as they are now. If either is missing, the base
            // bounds are used.
            ContentItem origin = this.ViewModel.GetContentItemByGUID(this.Connection.OriginGUID, true, true);
            ContentItem target = this.ViewModel.GetContentItemByGUID(this.Connection.TargetGUID, true, true);

            if (origin == null || target == null)
                return base.OnGetBounds();

            // Rect is a value type, so Union widens only this local rectangle. For example,
            // (0,0,10,10) joined with (20,5,10,10) gives (0,0,30,15).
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
