/*
 * Writes a visual to a new XPS file. Any existing file at the path is deleted first, and the view
 * model object itself is cast to a Visual, so the cast throws for a view model that is not one.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using Pinboard.DataModel;

namespace Pinboard.Export
{
  public class XPSExporter
  {
    public void Export(string filename, IViewModel viewModel)
    {
      if (filename == null)
      {
        throw new System.ArgumentNullException("filename");
      }

      FileInfo fi = new FileInfo(filename);
      if (fi.Exists)
      {
        File.Delete(fi.FullName);
      }

      XpsDocument xpsDocument = new XpsDocument(filename, FileAccess.ReadWrite);
      XpsDocumentWriter xpsDocumentWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);

      Visual visual = (Visual)viewModel;
      // ClearType is enabled on the visual before it is written, and the package is closed
      // afterwards to finish the file.
      RenderOptions.SetClearTypeHint(visual, ClearTypeHint.Enabled);
      xpsDocumentWriter.Write(visual);

      xpsDocument.Close();
    }
  }
}
