using System.Collections.Generic;

namespace Pinboard.DataModel
{
    /// <summary>
    /// A view that shows all boards of the document; the view model manager hands it the list whenever it changes.
    /// </summary>
    public interface IViewModelList
    {
        List<IViewModel> AllExistingViewModels { get; set; }
    }
}
