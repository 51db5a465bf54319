using System;
using System.Collections.Generic;
using InputFramework.MultiUserControls.AnyUndo;
using Pinboard.Undo.Operations;

namespace Pinboard.Undo
{
  /// <summary>
  /// Advanced BatchOperation that undoes and redoes related batches of contentItems using IContentItemOperation
  /// </summary>
  public class BrainstormAdvancedBatchOperation : AdvancedBatchOperation
  {
    /// <summary>
    /// Initializes a new instance of the BrainstormAdvancedBatchOperation class.
    /// </summary>
    /// <param name="time"></param>
    /// <param name="owner">other specific atributes will initialize by default</param>
    public BrainstormAdvancedBatchOperation(DateTime time, object owner) : base(time, owner)
    {
      // Batches of this type can be undone from the moment they are created, with no separate step
      // needed.
      Undoable = true;
    }



    /// <summary>
    /// Undo all nested operations and dependencies of this batch operation
    /// </summary>
    /// <returns></returns>
    protected override bool OnUndo()
    {
      //undo all dependent batch operations regardless of their membership state
      foreach (BatchOperation dependent in Parent.GetDependentBatchOperations(this, includeDependenciesInNonMemberObjects: false))
      {
        // Dependent batches are reverted before this batch's own operations, so nothing is left
        // relying on state that is about to be reverted.
        Parent.UndoBatch(dependent);
      }
      //undo all batch operations that have operations which contain contentItems that are subsequent to our current contentItem in the history
      foreach (BatchOperation operation in GetSubsequentBatchOperations(this, false))
      {
        // With false, only batches whose matching operations are not yet undone are picked, so
        // later changes to the same items are reverted before these earlier ones.
        Parent.UndoBatch(operation);
      }


      //undo all contentItems
      for (int i = Operations.Count - 1; i >= 0; i--)
      {
        // Runs newest to oldest. Operations already undone by one of the cascaded batches above
        // are skipped, so none is reversed twice.
        if (Operations[i].UndoMark == false)
        {
          Parent.AnyUndo(Operations[i]);
        }
      }


      //mark as undone
      UndoMark = true;

      // Always reports success; failures of the nested undos are not reflected here.
      return true;
    }


    /// <summary>
    /// Redo all operations and dependencies of this batch operation
    /// </summary>
    /// <returns></returns>
    protected override bool OnRedo()
    {
      //redo contentItems in dependent batch operations 
      List<BatchOperation> dependenciesToRedo = new List<BatchOperation>();
      // Collects the batches that hold this batch's dependencies, so they are redone before this
      // batch's own operations.
      foreach (Operation operation in Operations)
      {
        Operation dependency = operation.DependentOn;
        if (dependency is null)
        {
          continue;
        }

        // check whether the batch operation is able to be redone (is in the history and is undone)
        int lastOperation = Parent.OperationHistory.IndexOf(dependency);
        // Skips dependencies no longer in the history, dependencies inside this same batch (they
        // are redone below), and dependencies that are not undone.
        if (lastOperation == -1 || Parent.GetParentBatchOperation(dependency) == this || dependency.UndoMark == false)
        {
          continue;
        }

        // add to 'batch operations to redo' because the operation order needs to be maintained
        dependenciesToRedo.Add(Parent.GetParentBatchOperation(dependency));
      }

      foreach (BatchOperation dependents in dependenciesToRedo)
      {
        Parent.RedoBatch(dependents);
      }

      //redo all batch operations that have operations which contain contentItems that are previous to our current contentItem in the history
      foreach (BatchOperation operation in GetPreviousBatchOperations(this, true))
      {
        Parent.RedoBatch(operation);
      }

      //redo contentItems
      foreach (Operation operation in Operations)
      {
        // Runs oldest to newest, mirroring the reverse order of OnUndo. Only undone operations are
        // applied again.
        if (operation.UndoMark)
        {
          Parent.AnyUndo(operation);
        }
      }


      // Cleared only after every operation has been redone.
      UndoMark = false;

      return true;
    }

    /// <summary>
    /// Finds batch operations that contain operation that are subsequent to that of the specified operation
    /// </summary>
    /// <param name="operation"></param>
    /// <returns></returns>
    public List<BatchOperation> GetSubsequentBatchOperations(BatchOperation operation, bool undone)
    {
      List<BatchOperation> foundBatches = new List<BatchOperation>();

      foreach (Operation subOp in operation.Operations)
      {
        if (subOp is IContentItemOperation subOpIcio)
        {
          // IndexOf is -1 when subOp is not in the history, and then the whole history is scanned.
          // Example: Count 10 and index 4 scan entries 9 down to 5.
          int index = Parent.OperationHistory.IndexOf(subOp);
          int Count = Parent.OperationHistory.Count;
          for (int i = Count - 1; i > index; i--)
          {
            Operation parop = Parent.OperationHistory[i];
            if (Parent.OperationHistory[i] is IContentItemOperation icio)
            {
              // Matches on the item's Guid and on the requested undone state.
              if (icio.Guid == subOpIcio.Guid && parop.UndoMark == undone)
              {
                BatchOperation newBop = Parent.GetParentBatchOperation(parop);
                // Excludes the batch itself and keeps each batch once. Results are ordered newest
                // first.
                if (newBop != operation && !foundBatches.Contains(newBop))
                {
                  foundBatches.Add(newBop);
                }
              }
            }
          }
        }
      }


      return foundBatches;
    }


    /// <summary>
    /// Finds batch operations that contain operation that are previous to that of the specified operation
    /// </summary>
    /// <param name="operation"></param>
    /// <returns></returns>
    public List<BatchOperation> GetPreviousBatchOperations(BatchOperation operation, bool undone)
    {
      List<BatchOperation> foundBatches = new List<BatchOperation>();

      foreach (Operation subOp in operation.Operations)
      {
        if (subOp is IContentItemOperation subOpIcio)
        {
          // When subOp is not in the history, index is -1 and nothing is scanned. Example: index 4
          // scans entries 0 to 3, oldest first.
          int index = Parent.OperationHistory.IndexOf(subOp);
          for (int i = 0; i < index; i++)
          {
            Operation parop = Parent.OperationHistory[i];
            if (Parent.OperationHistory[i] is IContentItemOperation icio)
            {
              if (icio.Guid == subOpIcio.Guid && parop.UndoMark == undone)
              {
                BatchOperation newBop = Parent.GetParentBatchOperation(parop);
                if (newBop != operation && !foundBatches.Contains(newBop))
                {
                  foundBatches.Add(newBop);
                }
              }
            }
          }
        }
      }

      return foundBatches;
    }



    /// <summary>
    /// Assumes that MembershipCache has been rebuilt
    /// </summary>
    public void RecalcBounds()
    {
      // Only sets the flags; no bounds or hull are computed here.
      _recalcBounds = true;
      _recalcConvexHull = true;
    }

  }
}
