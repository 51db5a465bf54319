/*
 * Gives pen state adapters a shared, read-only reference to the StateViewModel they update.
 */
namespace PenStateLibrary.ViewModel
{
    public abstract class PenStateAdapterBase
    {
        protected StateViewModel ViewModel { get; }
        protected PenStateAdapterBase(StateViewModel viewModel)
        {
            ViewModel = viewModel;
        }
    }
}
