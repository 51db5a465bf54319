using InputFramework.MultiUserControls.Utilities;

namespace Paper.ViewModel
{
    /// <summary>
    /// An item of a document's overview: a page or a group of pages.
    /// </summary>
    public abstract class ItemViewModel : BindableObject
    {
    }
}
