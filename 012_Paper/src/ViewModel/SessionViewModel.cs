using InputFramework.MultiUserControls.Utilities;

namespace Paper.ViewModel
{
    /// <summary>
    /// What a Paper window works on: the open document.
    /// </summary>
    public class SessionViewModel : BindableObject
    {
        public SessionViewModel(DocumentViewModel documentViewModel)
        {
            DocumentViewModel = documentViewModel;
        }

        public DocumentViewModel DocumentViewModel { get; }
    }
}
