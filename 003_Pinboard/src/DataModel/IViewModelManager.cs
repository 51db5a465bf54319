namespace Pinboard.DataModel
{
    /// <summary>
    /// The document as exporters and printing see it: the active board and its view model, the print
    /// view (the board drawn without its controls), and where documents are saved by default.
    /// </summary>
    public interface IViewModelManager
    {
        ItemCollection ActiveDataModel { get; }

        IViewModel ActiveViewModel { get; }

        string DefaultName { get; set; }

        string DefaultDirectory { get; set; }

        string DefaultExtension { get; set; }

        void EnablePrintView();

        void DisablePrintView();
    }
}
