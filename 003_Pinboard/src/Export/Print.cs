/*
 * Prints either the active document or a selection by reusing ImageExporter.CreateVisual and
 * scaling the result onto one printed page. Unless the default printer is requested, the user
 * chooses a printer first, and cancelling the dialog ends the call without printing.
 */
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pinboard.DataModel;
using Pinboard.Properties;
using Pinboard.View.Shell;

namespace Pinboard.Export
{
  public class Print
  {
    public void PrintDocument(IViewModelManager viewModelManager, bool useDefaultPrinter = false)
    {
      PrintDialog printDialog = new PrintDialog();
      if (!useDefaultPrinter)
      {
        // ShowDialog returns a nullable bool, so both false and null count as a cancel.
        if (printDialog.ShowDialog() != true) return;
      }

      Visual visual = this.GetVisual(viewModelManager);
      this.PrintVisual(printDialog, visual);
    }

    public void PrintSelection(List<ContentItem> contentItems, IViewModel viewModel, bool useDefaultPrinter = false)
    {
      PrintDialog printDialog = new PrintDialog();
      if (!useDefaultPrinter)
      {
        if (printDialog.ShowDialog() != true) return;
      }

      Visual visual = this.GetVisual(contentItems, viewModel);
      this.PrintVisual(printDialog, visual);
    }

    private Visual GetVisual(IViewModelManager viewModelManager)
    {
      ImageExporter exporter = new ImageExporter();
      exporter.Dpi = Settings.Default.ImageExportDPI;

      Rect bounds = viewModelManager.ActiveViewModel.PageManagerVM.TotalBounds;
      // The document view is clipped to the total page bounds and includes background items, as in
      // the whole-document image export.
      Visual visual = exporter.CreateVisual(viewModelManager.ActiveDataModel.Items, viewModelManager.ActiveDataModel.Connections, viewModelManager.ActiveViewModel.BackgroundItems, new Thickness(), bounds);

      return visual;
    }

    private Visual GetVisual(List<ContentItem> contentItems, IViewModel viewModel)
    {
      ImageExporter exporter = new ImageExporter();
      exporter.Dpi = Settings.Default.ImageExportDPI;

      // Without a clipping rectangle the visual is cropped to the selection, as in the selection's PNG export.
      Visual visual = exporter.CreateVisual(contentItems, viewModel.GetConnectionsOfItems(contentItems), null, new Thickness());

      return visual;
    }

    private void PrintVisual(PrintDialog printDialog, Visual visual)
    {
      // The imageable area of the selected printer and ticket decides both the page size and the
      // origin of the printed content.
      PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);

      // A Viewbox scales the exported canvas uniformly to fit inside the imageable area. Layout is
      // forced by hand because the Viewbox is never shown in a window.
      Viewbox viewBox = new Viewbox()
      {
        Child = visual as UIElement,
        Width = capabilities.PageImageableArea.ExtentWidth,
        Height = capabilities.PageImageableArea.ExtentHeight
      };
      Size pageSize = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
      viewBox.Measure(pageSize);
      viewBox.Arrange(new Rect(new Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight), pageSize));

      printDialog.PrintVisual(viewBox, "Print");
    }
  }
}
