/*
 * Builds an off-screen WPF canvas that copies what the wall currently shows for a set of content
 * items, their connections and optional background items, and turns it into a bitmap, an image
 * file or a stream. CreateVisual is the shared core: it lays out VisualBrush-filled rectangles in
 * layers, from background and expanded groups at the back to items at the front, positioned
 * relative to a clipping rectangle or cropped to the rendered content. The Export overloads then
 * either return that visual's bitmap or encode it, picking GIF, JPEG or PNG from a file name.
 * Pixel size follows the DpiX/DpiY properties and the on-screen scale of the visual.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using Pinboard.Interop.Exporter;
using Pinboard.Properties;
using Pinboard.View;
using Pinboard.View.Shell;

namespace Pinboard.Export
{
  public class ImageExporter : ISelectionExporter, IDocumentExporter
  {
    public double DpiX { get; set; }
    public double DpiY { get; set; }

    /// <summary>
    /// Write-only shortcut that sets the horizontal and vertical resolution to the same value.
    /// </summary>
    public double Dpi { set { this.DpiX = this.DpiY = value; } }

    public void Export(Stream exportStream, IEnumerable<ContentItem> content, IViewModel viewModel, Transform pageTransform, string contextString, string title)
    {
      // Both stream-based exports reload the resolution from settings on each call, overwriting
      // any DpiX/DpiY set earlier on this instance.
      this.Dpi = Settings.Default.ImageExportDPI;

      try
      {
        // Print view stays on only while the selection is rendered; the finally block switches it
        // off again even when rendering or encoding throws.
        ViewModelManager.Instance.EnablePrintView();
        BitmapSource exportBitmap;
        
        List<ContentItem> contentList = content.ToList();
        // No clipping rectangle and zero padding are passed, so the image is cropped tightly to
        // the rendered selection. The contextString is used only to pick the encoder from its
        // extension.
        this.Export(contentList, viewModel.GetConnectionsOfItems(contentList, false), new Thickness(), out exportBitmap);

        BitmapEncoder encoder = this.GetEncoder(contextString);
        encoder.Frames.Add(BitmapFrame.Create(exportBitmap));
        encoder.Save(exportStream);
      }
      finally
      {
        ViewModelManager.Instance.DisablePrintView();
      }
    }

    public void Export(Stream exportStream, IViewModelManager document, Transform pageTransform, string contextString, string title)
    {
      this.Dpi = Settings.Default.ImageExportDPI;

      try
      {
        document.EnablePrintView();

        // The whole-document export clips to the total bounds of all pages and includes background
        // items, so the image covers the page area rather than just the content.
        var bounds = document.ActiveViewModel.PageManagerVM.TotalBounds;
        BitmapSource exportBitmap;
        this.Export(
          document.ActiveViewModel.DataModel.Items,
          document.ActiveViewModel.DataModel.Connections,
          document.ActiveViewModel.BackgroundItems,
          bounds,
          out exportBitmap);

        BitmapEncoder encoder = this.GetEncoder(contextString);
        encoder.Frames.Add(BitmapFrame.Create(exportBitmap));
        encoder.Save(exportStream);
      }
      finally
      {
        document.DisablePrintView();
      }
    }

    public void Export(Visual visual, string filename)
    {
      BitmapSource bitmap = this.VisualToBitmapSource(visual);

      BitmapEncoder encoder = this.GetEncoder(filename);
      encoder.Frames.Add(BitmapFrame.Create(bitmap));

      // File.Create overwrites an existing file at the same path.
      using (Stream outputStream = File.Create(filename))
      {
        encoder.Save(outputStream);
      }
    }

    public void Export(Visual visual, out BitmapSource bitmap)
    {
      bitmap = this.VisualToBitmapSource(visual);
    }

    public void Export(IList<ContentItem> items, IList<ItemConnection> connections, string filename, Rect viewBounds)
    {
      Visual visual = this.CreateVisual(items, connections, null, new Thickness(), viewBounds);
      this.Export(visual, filename);
    }

    public void Export(IList<ContentItem> items, IList<ItemConnection> connections, string filename, Thickness padding)
    {
      // The clip is derived from the model bounds of the items grown by the padding. For example,
      // bounds (100,100,300,200) with padding 10 on every side give (90,90,320,220). That
      // rectangle is then passed with zero padding so it is not grown twice.
      Rect contentBounds = this.GetBounds(items);
      contentBounds.Offset(-padding.Left, -padding.Top);
      contentBounds.Width += padding.Left + padding.Right;
      contentBounds.Height += padding.Top + padding.Bottom;

      Visual visual = this.CreateVisual(items, connections, null, new Thickness(), contentBounds);

      this.Export(visual, filename);
    }

    public void Export(IList<ContentItem> items, IList<ItemConnection> connections, IList<ContentItem> backgroundItems, Rect viewBounds, out BitmapSource bitmap)
    {
      Visual visual = this.CreateVisual(items, connections, backgroundItems, new Thickness(), viewBounds);
      this.Export(visual, out bitmap);
    }

    /// <summary>
    /// Without a clipping rectangle, CreateVisual crops to the rendered viewer bounds and adds this
    /// padding around them.
    /// </summary>
    public void Export(IList<ContentItem> items, IList<ItemConnection> connections, Thickness padding, out BitmapSource bitmap)
    {
      Visual visual = this.CreateVisual(items, connections, null, padding);
      this.Export(visual, out bitmap);
    }

    /// <summary>
    /// This method creates a visual for a given set of content items and their connections.
    /// </summary>
    /// <param name="items">The list of items to export as visual.</param>
    /// <param name="connections">The list of item connections to export as visual.</param>
    /// <param name="padding">The padding to have around the exported area (in device-independent units (1/96 inch per unit))</param>
    /// <returns>A <see cref="Visual"/> which represents the specified content items and their connections.</returns>
    public Visual CreateVisual(IList<ContentItem> items, IList<ItemConnection> connections, IList<ContentItem> backgroundItems, Thickness padding, Rect? clippingRectangle = null)
    {
      // The smallest rectangle which encloses all items:
      Rect boundingRect = Rect.Empty;
      Rect clippingRect = new Rect();

      // A given clip is grown by the padding on every side. For example, (100,50,800,600) with
      // padding 10 becomes (90,40,820,620). Without a clip, clippingRect stays at (0,0,0,0), so
      // elements keep wall coordinates until the padding step further down shifts them.
      if (clippingRectangle.HasValue)
      {
        clippingRect = clippingRectangle.Value;
        clippingRect.Offset(-padding.Left, -padding.Top);
        clippingRect.Width += padding.Left + padding.Right;
        clippingRect.Height += padding.Top + padding.Bottom;
      }

      // Children are drawn in the order they are added, so each later loop paints over the earlier
      // ones: background, then expanded groups, then connections, then items.
      Canvas containerCanvas = new Canvas();
      if (backgroundItems != null)
      {
        foreach (var item in backgroundItems)
          this.RenderItem(item, clippingRect, containerCanvas, ref boundingRect);
      }

      // First, create visuals for all expanded groups. This is done before rendering the items
      // so that the groups lie beneath them.
      foreach (ContentItem item in items)
      {
        ItemStack stack = item as ItemStack;
        if (stack != null && !stack.Collapsed)
        {
          UIElement groupView = this.GetGroupViewFromItem(stack);
          FrameworkElement feClonedElement = this.GetClonedElement(groupView);

          // Group bounds come from the group view's own descendant bounds and are shifted only by
          // the clip's origin.
          Rect relativeBounds = VisualTreeHelper.GetDescendantBounds(groupView);
          if (!relativeBounds.IsEmpty)
          {
            // Offset item because otherwise, the visual will show the lower right part of the UI element only.
            relativeBounds.Offset(-clippingRect.Left, -clippingRect.Top);
            this.RenderItem(containerCanvas, feClonedElement, relativeBounds);
            boundingRect.Union(relativeBounds);
          }
        }
      }

      // Now render all connections
      if (connections != null)
      {
        foreach (ItemConnection connection in connections)
        {
          FrameworkElement feFrameworkElement = this.GetClonedElement(connection);
          if (feFrameworkElement == null)
            continue;

          // A connection whose view is not found has already been skipped by the null check above,
          // so the zero-size rectangle returned here for that case is not used.
          Rect relativeBounds = this.GetConnectionViewerBounds(connection);
          if (!relativeBounds.IsEmpty)
          {
            relativeBounds.Offset(-clippingRect.Left, -clippingRect.Top);
            this.RenderItem(containerCanvas, feFrameworkElement, relativeBounds);
            boundingRect.Union(relativeBounds);
          }
        }
      }

      // Now, render all items. This has to be done after rendering the above because due to transforms and the lacking z index,
      // items cannot just be rendered when encountered. 
      foreach (ContentItem item in items)
      {
        this.RenderItem(item, clippingRect, containerCanvas, ref boundingRect);
      }

      // Apply additional padding (if not already specified)
      if (!clippingRectangle.HasValue && DoubleUtil.IsValidNumber(boundingRect.Left) && DoubleUtil.IsValidNumber(boundingRect.Top))
      {
        // This step runs only when no clip was given. When nothing was rendered, boundingRect is
        // still Rect.Empty, whose Left and Top are positive infinity. The shift moves the
        // content's top-left corner to (padding.Left, padding.Top). For example, content at
        // (200,300) sized 400x100 with padding 20 is shifted by (-180,-280) and the canvas becomes
        // 440x140.
        Vector paddingOffset = new Vector(-boundingRect.Left + padding.Left, -boundingRect.Top + padding.Top);
        this.OffsetItems(containerCanvas, paddingOffset);
        boundingRect.Offset(paddingOffset);

        boundingRect.Width += padding.Left + padding.Right;
        boundingRect.Height += padding.Bottom + padding.Top;

        clippingRect = boundingRect;
      }

      // The canvas is not part of any window, so Measure and Arrange must run here to give it a
      // RenderSize; GetVisualBounds reads that size when the bitmap is made.
      containerCanvas.Width = clippingRect.Width;
      containerCanvas.Height = clippingRect.Height;

      // Force rendering of all items
      containerCanvas.Measure(clippingRect.Size);
      containerCanvas.Arrange(new Rect(clippingRect.Size));

      return containerCanvas;
    }

    /// <summary>
    /// Items are centred on their Position. For example, a 200x100 viewer at (500,300) starts at
    /// (400,250), and with a view origin of (100,50) it lands at (300,200) on the canvas.
    /// renderedBounds accumulates every placed rectangle for the caller's cropping step.
    /// </summary>
    private void RenderItem(ContentItem item, Rect viewBounds, Canvas rootVisual, ref Rect renderedBounds)
    {
      FrameworkElement feClonedElement = this.GetClonedElement(item);
      if (feClonedElement != null)
      {
        Size itemSize = this.GetItemViewerSize(item);
        if (!itemSize.IsEmpty)
        {
          Rect relativeBounds = new Rect(itemSize);
          // Offset item by its center position because otherwise, the visual will show the lower right part of the UI element only.
          relativeBounds.Offset(item.Position.X - relativeBounds.Width / 2d, item.Position.Y - relativeBounds.Height / 2d);
          relativeBounds.Offset(-viewBounds.Left, -viewBounds.Top);
          this.RenderItem(rootVisual, feClonedElement, relativeBounds);
          renderedBounds.Union(relativeBounds);
        }
      }

      // For an expanded stack, the stack's own element is placed first and its member items on
      // top, each with the same centring rule.
      if (item is ItemStack)
      {
        ItemStack stack = (ItemStack)item;
        if (!stack.Collapsed)
        {
          foreach (ContentItem stackItem in stack.Stack)
          {
            feClonedElement = this.GetClonedElement(stackItem);
            if (feClonedElement != null)
            {
              Size itemSize = this.GetItemViewerSize(stackItem);
              if (!itemSize.IsEmpty)
              {
                Rect relativeBounds = new Rect(itemSize);
                // Offset item by its center position because otherwise, the visual will show the lower right part of the UI element only.
                relativeBounds.Offset(stackItem.Position.X - relativeBounds.Width / 2d, stackItem.Position.Y - relativeBounds.Height / 2d);
                relativeBounds.Offset(-viewBounds.Left, -viewBounds.Top);
                this.RenderItem(rootVisual, feClonedElement, relativeBounds);
                renderedBounds.Union(relativeBounds);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns null for a null target, for a visual with neither positive width nor height, or when
    /// creating or rendering the bitmap throws; the exception is only traced.
    /// </summary>
    public static BitmapSource RenderVisual(Visual target, double dpiX, double dpiY)
    {
      if (target == null)
        return null;

      RenderTargetBitmap bitmap = null;
      try
      {
        Rect bounds = GetVisualBounds(target);
        if (!(bounds.Width > 0) && !(bounds.Height > 0))
          return null;

        // Visuals shown in the main window get their screen scaling multiplied into the pixel
        // size.
        double scaleFactor = GetScaleFactorToScreen(target);

        // Bitmap size is the size in device-independent units times dpi/96 times the scale factor.
        // For example, 960 units at 192 dpi with scale 1 gives 1920 pixels.
        bitmap = new RenderTargetBitmap((int)(bounds.Width * dpiX / 96.0 * scaleFactor), (int)(bounds.Height * dpiY / 96.0 * scaleFactor),
          dpiX, dpiY, PixelFormats.Pbgra32);
        bitmap.Render(target);
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine("Couldn't render visual to texture. " + ex.Message);
      }

      return bitmap;
    }

    /// <summary>
    /// Returns an encoder instance for converting the specified content type to the corresponding encoding.
    /// </summary>
    /// <param name="filename">The file type to export to</param>
    /// <returns>A suitable encoder instance</returns>
    private BitmapEncoder GetEncoder(string filename)
    {
      // A null name throws, while a name with no known extension falls through to PNG.
      if (filename == null)
      {
        throw new ArgumentNullException("filename");
      }
      // The comparison is case-insensitive. .gif and .jpg/.jpeg map to their encoders, anything else to PNG.
      string extension = System.IO.Path.GetExtension(filename).ToLowerInvariant();
      if (extension == ".gif")
      {
        return new GifBitmapEncoder();
      }
      if (extension == ".png")
      {
        return new PngBitmapEncoder();
      }
      if (extension == ".jpg" || extension == ".jpeg")
      {
        return new JpegBitmapEncoder();
      }

      return new PngBitmapEncoder();
    }

    private UIElement GetViewerFromItem(ContentItem item)
    {
      // Items without a viewer on the wall yield null, and callers then skip them.
      MetaViewer viewer = MainView.Instance.uxWallView.GetViewer(item);
      if (viewer == null)
        return null;

      return viewer.MetaContainer;
    }

    /// <summary>
    /// This method returns the visual representation (group container) for a certain group
    /// represented by its associated item stack.
    /// </summary>
    private UIElement GetGroupViewFromItem(ItemStack item)
    {
      return MainView.Instance.uxWallView.GroupManager.GetGroup(item);
    }

    private UIElement GetConnectionViewer(ItemConnection connection)
    {
      // Finds the connection's view by a linear search comparing with ==. A view without a
      // TightTwine also yields null.
      foreach (View.Connection view in MainView.Instance.uxWallView.uxTightTwineCanvas.Strategy.Connections)
      {
        if (view.ItemConnection == connection)
          return view.TightTwine;
      }
      return null;
    }

    private Rect GetConnectionViewerBounds(ItemConnection connection)
    {
      foreach (View.Connection view in MainView.Instance.uxWallView.uxTightTwineCanvas.Strategy.Connections)
      {
        if (view.ItemConnection == connection)
        {
          if (view.TightTwine != null)
          {
            GeneralTransform transform = view.TightTwine.TransformToVisual(MainView.Instance.uxWallView.uxItemCanvas);
            // The bounds are in the twine's own coordinate space, the same way group bounds are
            // taken.
            return VisualTreeHelper.GetDescendantBounds(view.TightTwine);
          }
        }
      }
      return new Rect();
    }

    private static Rect GetVisualBounds(Visual visual)
    {
      if (visual == null)
        throw new ArgumentNullException("visual");

      Rect bounds = Rect.Empty;
      UIElement element = visual as UIElement;

      if (element != null)
      {
        // RenderSize is set only after layout, which CreateVisual forces for its canvas. When both
        // width and height are zero, the descendant bounds are used instead.
        bounds = new Rect(element.RenderSize);
      }

      // Try to use the descendant bounds if there's no renderized content or one something is off.
      if (bounds.Width == 0 && bounds.Height == 0)
      {
        bounds = VisualTreeHelper.GetDescendantBounds(visual);
      }

      return bounds;
    }

    private static double GetScaleFactorToScreen(Visual target)
    {
      try
      {
        GeneralTransform parentTranform = target.TransformToAncestor(MainWindow.Instance);
        // Mapping a 1x1 rectangle into window space gives the horizontal scale as its width; the
        // same value is applied to both axes. When the visual is not under the main window,
        // TransformToAncestor throws and the catch falls back to 1.0.
        Rect sizeTransformed = parentTranform.TransformBounds(new Rect(0, 0, 1, 1));
        return sizeTransformed.Width;
      }
      catch //Just in case for any exception we ignore it for the best scale factor
      {
        return 1.0;
      }
    }

    /// <summary>
    /// The clone is sized to the full bounds and positioned through Canvas attached properties,
    /// which OffsetItem reads back.
    /// </summary>
    private void RenderItem(Canvas container, FrameworkElement feElement, Rect bounds)
    {
      feElement.Width = bounds.Width;
      feElement.Height = bounds.Height;

      Canvas.SetLeft(feElement, bounds.Left);
      Canvas.SetTop(feElement, bounds.Top);

      container.Children.Add(feElement);
    }

    private void OffsetItems(Canvas container, Vector offset)
    {
      foreach (UIElement element in container.Children)
      {
        this.OffsetItem(container, element, offset);
      }
    }

    /// <summary>
    /// Every child was placed through RenderItem, so Left and Top are set before they are shifted
    /// here.
    /// </summary>
    private void OffsetItem(Canvas container, UIElement uiElement, Vector offset)
    {
      double left = Canvas.GetLeft(uiElement);
      double top = Canvas.GetTop(uiElement);

      Canvas.SetLeft(uiElement, left + offset.X);
      Canvas.SetTop(uiElement, top + offset.Y);
    }

    /// <summary>
    /// Uses the model's own Bounds, not the viewer sizes that CreateVisual measures.
    /// </summary>
    private Rect GetBounds(IList<ContentItem> items)
    {
      Rect bounds = Rect.Empty;
      foreach (ContentItem item in items)
      {
        bounds.Union(item.Bounds);
      }
      return bounds;
    }

    private FrameworkElement GetClonedElement(ContentItem item)
    {
      UIElement uiElement = this.GetViewerFromItem(item);
      if (uiElement == null)
        return null;

      return this.GetClonedElement(uiElement);
    }

    private Size GetItemViewerSize(ContentItem item)
    {
      if (item is ItemStack)
      {
        // Stacks take their size from the model; other items take the measured size of their
        // on-screen viewer, or Size.Empty when they have none.
        return new Size(item.Width, item.Height);
      }

      UIElement uiElement = this.GetViewerFromItem(item);
      if (uiElement == null)
        return Size.Empty;

      return GetVisualBounds(uiElement).Size;
    }

    private FrameworkElement GetClonedElement(ItemConnection connection)
    {
      UIElement uiElement = this.GetConnectionViewer(connection);
      if (uiElement == null)
        return null;

      return this.GetClonedElement(uiElement);
    }

    /// <summary>
    /// The VisualBrush paints the live on-screen element instead of copying it, so the export shows
    /// the element's current appearance.
    /// </summary>
    private FrameworkElement GetClonedElement(UIElement item)
    {
      VisualBrush visualBrush = new VisualBrush(item);

      MetaContainer metaContainer = item as MetaContainer;
      if (metaContainer != null)
      {
        // For a MetaContainer, the brush viewport is pinned to the element's descendant bounds in
        // absolute units.
        visualBrush.ViewportUnits = BrushMappingMode.Absolute;
        visualBrush.Viewport = VisualTreeHelper.GetDescendantBounds(item);
      }

      // UniformToFill keeps the aspect ratio and fills the rectangle completely, cropping any
      // overflow.
      visualBrush.Stretch = Stretch.UniformToFill;

      return new Rectangle { Fill = visualBrush };
    }

    private BitmapSource VisualToBitmapSource(Visual visual)
    {
      // High-quality scaling is set only for the duration of the render, and the visual's previous
      // mode is restored in finally.
      BitmapScalingMode oldMode = RenderOptions.GetBitmapScalingMode(visual);
      try
      {
        RenderOptions.SetBitmapScalingMode(visual, BitmapScalingMode.HighQuality);
        return RenderVisual(visual, this.DpiX, this.DpiY);
      }
      finally
      {
        RenderOptions.SetBitmapScalingMode(visual, oldMode);
      }
    }
  }
}
