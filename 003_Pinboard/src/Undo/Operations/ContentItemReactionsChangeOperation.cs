using System.Collections.ObjectModel;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using System;
using System.Linq;
using System.Windows;

namespace Pinboard.Undo.Operations
{
  /// <summary>
  /// Change operation for ContentItem Reactions
  /// </summary>
  public class ContentItemReactionsChangeOperation : ContentItemChangeOperation
  {
    /// <summary>
    /// Initializes a new instance of the ContentItemReactionsChangeOperation class.
    /// </summary>
    /// <param name="owner">The InteractingUser who performed the operation </param>
    /// <param name="viewModel">The view model that contained the content item</param>
    /// <param name="contentItemGuid">The ContentItem that has its reactions changed</param>
    /// <param name="oldReactions">The reactions before the change operation</param>
    /// <param name="newReactions">The reactions after the change operation</param>
    public ContentItemReactionsChangeOperation(InteractingUser owner, ViewModel viewModel, Guid contentItemGuid, ObservableCollection<ReactionObject> oldReactions, ObservableCollection<ReactionObject> newReactions) : base(owner, viewModel, contentItemGuid)
    {
      ViewModel = viewModel;
      OldReactions = oldReactions;
      NewReactions = newReactions;
    }

    /// <summary>
    /// Gets or sets the old reactions of the item
    /// </summary>
    public ObservableCollection<ReactionObject> OldReactions { get; set; }

    /// <summary>
    /// Gets or sets the new reactions after the change
    /// </summary>
    public ObservableCollection<ReactionObject> NewReactions { get; set; }

    public override Operation Inverse()
    {
      // The inverse gets new collections of cloned reactions instead of this operation's
      // collections, with old and new swapped.
      return new ContentItemReactionsChangeOperation((Owner as InteractingUser), ViewModel, Guid, new ObservableCollection<ReactionObject>(NewReactions.Select(reaction => reaction.Clone() as ReactionObject)), new ObservableCollection<ReactionObject>(OldReactions.Select(reaction => reaction.Clone() as ReactionObject)))
      {
        ID = ID,
        History = History,
        IsInverse = true
      };
    }

    public override void Execute()
    {
      // Resolved by Guid at execution time.
      ContentItem item = Element;

      // When the item is missing, the failure is reported and the reactions are left unchanged.
      if (item == null)
      {
        History.Fail("InkItemStrokeChangeOperation: Element is not an InkItem.");
        return;
      }
      
      // Replaces the whole set. The objects in NewReactions themselves are added, so the item
      // holds the same instances as this operation.
      item.Reactions.Clear();
      item.Reactions.AddRange(NewReactions);
    }

    public override object Clone()
    {
      // Shallow copy: the clone shares both reaction collections.
      return MemberwiseClone();
    }

    public override Rect OnGetBounds()
    {
      // When the item is missing, the failure is reported and empty bounds are returned.
      ContentItem item = Element;
      if (item == null)
      {
        History.Fail("ContentItemReactionsChangeOperation: Element not found.");
        return Rect.Empty;
      }
      return item.Bounds;
    }

    public override PolygonRegion OnGetConvexHull()
    {
      return new PolygonRegion(GetBounds());
    }

    public override string ToString()
    {
      string dependentToString = "";
      if (DependentOn != null)
      {
        dependentToString = DependentOn.ID.ToString();
      }
      // Only the counts of old and new reactions are printed.
      return base.ToString() + " ContentItem[" + Element + "] DependentOn[" + dependentToString + "] Reactions [" + OldReactions.Count + "] To [" + NewReactions.Count + "]";
    }
  }
}
