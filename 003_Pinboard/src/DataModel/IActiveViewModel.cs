namespace Pinboard.DataModel
{
    /// <summary>
    /// A view that shows the active board; the view model manager hands it each new active view model.
    /// </summary>
    public interface IActiveViewModel
    {
        IViewModel ViewModel { get; set; }
    }
}
