using System;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.WPFDevices;
using Pinboard.DataModel;

namespace Pinboard.Undo.Operations
{
  /// <summary>
  /// Change operation of a ContentItem
  /// </summary>
  public class ContentItemChangeOperation : Operation, IContentItemOperation
  {
    /// <summary>
    /// Constructs a new instance of the operation.
    /// </summary>
    /// <param name="owner">InteractingUser</param>
    /// <param name="viewModel">The view model that should contain the element</param>
    /// <param name="guid">GUID of the item to be changed.</param>
    public ContentItemChangeOperation(object owner, ViewModel viewModel, Guid guid) : base(owner)
    {
      // Only the GUID is kept; the item is resolved through the view model whenever it is needed.
      ViewModel = viewModel;
      Guid = guid;
    }


    /// <summary>
    /// element gotten from the ViewModelManager
    /// </summary>
    public ContentItem Element
    {
      // Looked up on every access, so this yields whatever the view model returns when the item is
      // no longer present.
      get => ViewModel.GetContentItemByGUID(Guid);

      set
      {
        // The setter only takes the GUID. A null value is reported through History.Fail and leaves
        // Guid unchanged.
        if (value != null)
        {
          Guid = value.GUID;
        }
        else
        {
          History.Fail("Cannot set Element to null");
        }
      }
    }

    /// <summary>GUID of the ContentItem to be changed.</summary>
    public Guid Guid { get; set; }

    /// <summary>
    /// Gets or sets the view model in which the element is located
    /// </summary>
    public ViewModel ViewModel { get; protected set; }

    /// <remarks>
    /// Is called everytime a new item is added to make sure that only operations of the same types and properties can be merged together.
    /// </remarks>
    /// <param name="other">The operation that's newly added</param>
    /// <returns>
    /// Whether the ops can be merged together
    /// </returns>
    public virtual bool IsSameOperationType(ContentItemChangeOperation other)
    {
      // The base rule compares only the exact runtime type; subclasses can narrow it further.
      return GetType() == other.GetType();
    }

  }
}
