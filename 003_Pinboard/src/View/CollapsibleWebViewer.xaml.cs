/*
 * Renders a web note's HTML in an offscreen WinForms WebBrowser, captures it as a bitmap, trims
 * white margins and shows the result, scaled down, as the background of an ink canvas for
 * annotating. The constructor sizes the browser from the note's images, rewrites image paths and
 * loads the HTML. OnDocumentCompleted then measures, renders, crops and scales the page, sets the
 * item's width and height, and disposes the browser, so that work happens once per viewer.
 * Collapse and expand slide the content with an animation, and the item's height follows the
 * animation on every frame. A single tap toggles edit mode, which enlarges the viewer and shows
 * the control panel.
 */
using Microsoft.Surface.Presentation;
using Pinboard.DataModel;
using Pinboard.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.Utilities.InkAnalyzer;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Ink;
using InputFramework.WPFDevices.PreProcessing;

namespace Pinboard.View
{
    /// <summary>
    /// Interaction logic for CollapsibleWebViewer.xaml
    /// </summary>
    public partial class CollapsibleWebViewer : MetaSourceViewer
    {
        /// <summary>
        /// Frees the GDI bitmap handle that Bitmap.GetHbitmap returns in OnDocumentCompleted.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Wires input, data-model and ink handlers and starts loading the HTML. Only the browser
        /// load is started here; thumbnail size, item height and the background image are set once
        /// the load completes.
        /// </summary>
        public CollapsibleWebViewer(WebNoteItem item)
            : base(item, item.Source)
        {
            this.InitializeComponent();

            // Platform input: Handle Single-Tap
            PreProcessor.AddSingleTapEventHandler(this, new PreProcessor.SingleTapRoutedEventHandler(OnTabOnViewer));

            // Item is set again after the base constructor, and the Collapsed setter below writes
            // back to it, so it must be assigned before Collapsed.
            Item = item;

            // Hang on data model change
            item.PropertyChanged += this.OnItemPropertyChanged;

            // Set the collapsed state
            this.Collapsed = item.Collapsed;

            // Hang on
            this.SelectionStateChanged += new MetaViewer.SelectionStateChangedEvent(OnSelectionStateChanged);

            // Update title and keyword strings
            this.uxTitleTextBlock.Text = item.Title;
            // Title and tags are copied once here; later changes to them on the item are not
            // shown.
            this.uxKeywordTextBlock.Text = item.Tags;

            // Register edit toggle handling
            EditModeChanged += OnEditStateChanged;

            // Set initial size of web browser,
            // do to image loading, we will loose the HTML source -> remember rectangle
            Rectangle rect = GetSize(item.Data);
            // The browser starts at least 550 by 850 pixels, because GetSize starts from the
            // initial size and adds 50 to each side.
            _browser.Width = rect.Width;
            _browser.Height = rect.Height;

            // Trigger event handler to crop content
            _browser.DocumentCompleted += OnDocumentCompleted;

            // Change image source in html code to absolute path
            // Otherwise the images won't be found in the CollapsibleWebViewer
            WebString web = new WebString(item.Data.Replace("en-note", "body"));
            // Each image tag's src is prefixed with the entry assembly's folder, so a src of
            // "img\a.png" becomes that folder plus "\img\a.png". Unlike GetSize, an http source is
            // rewritten too.
            foreach (WebString tag in web.GetImageTags())
            {
                // GetPath reads the value of the tag's src attribute.
                string imgSrc = tag.GetPath("src");
                // Replace rewrites every occurrence of this whole tag in the content, so identical
                // tags are handled in one pass.
                string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\" + imgSrc;
                // The rewrite replaces the src text only inside this tag's text, then puts the
                // changed tag back into the whole content.
                web.Content = web.Content.Replace(tag.Content, tag.Content.Replace(imgSrc, path));
            }

            // Load HTML source code into web browser which triggers the CropContent method after being loaded
            _browser.DocumentText = web.Content;

            // Bind the strokes to the moth loaded and scaled strokes
            System.Windows.Data.Binding strokes = new System.Windows.Data.Binding("StrokeCollection");
            // The ink canvas shows the item's own StrokeCollection, so ink drawn here is stored on
            // the item.
            strokes.Source = item;
            // The binding has an explicit source, so it is resolved here, before the handlers
            // below are attached.
            uxInkCanvas.SetBinding(InkCanvas.StrokesProperty, strokes);

            // Attached to the collection in place at this point, so only strokes added later get
            // the restyling in OnCollectionChanged.
            uxInkCanvas.Strokes.CollectionChanged += OnCollectionChanged;
            // StrokeCollected fires after the canvas has added the new stroke, so
            // OnStrokeCollected can see it in Strokes.
            uxInkCanvas.StrokeCollected += OnStrokeCollected;
        }

        /// <summary>
        /// Undoes each subscription made in the constructor so the item, the canvas and the input
        /// preprocessor stop calling into this viewer.
        /// </summary>
        public override void Dispose()
        {
            // The browser may already be disposed by OnDocumentCompleted; detaching its handler
            // below only removes a delegate.
            base.Dispose();

            PreProcessor.RemoveSingleTapEventHandler(this, new PreProcessor.SingleTapRoutedEventHandler(OnTabOnViewer));
            this.Item.PropertyChanged -= OnItemPropertyChanged;
            SelectionStateChanged -= new MetaViewer.SelectionStateChangedEvent(OnSelectionStateChanged);
            EditModeChanged -= OnEditStateChanged;
            _browser.DocumentCompleted -= OnDocumentCompleted;
            uxInkCanvas.Strokes.CollectionChanged -= OnCollectionChanged;
            uxInkCanvas.StrokeCollected -= OnStrokeCollected;
        }

        #region Item Change hanlder
        /// <summary>
        /// Reacts only to "ScaleFactor" changes on the item and ignores every other property name.
        /// </summary>
        private void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The title is hidden while the container scale is below the thumbnail factor; for
            // example with a factor of 0.25 a container scale of 0.2 hides it and 0.3 shows it.
            if (e.PropertyName == "ScaleFactor")
            {
                // Hide title text if the note is too small
                if (this.MetaContainerScaleFactor < this._minimizedScaleFactor)
                {
                    this.TitleTextVisible = false;
                }
                else
                {
                    this.TitleTextVisible = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Restyles each newly added stroke: alpha 230 red, with width and height multiplied by
        /// twice the thumbnail factor.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Scale down the most recently added stroke to scale of content
            if (e.NewItems != null)
            {
                foreach (Stroke s in e.NewItems)
                {
                    // A stroke whose width is 4 at a factor of 0.25 becomes 4 × 0.25 × 2 = 2 wide.
                    s.DrawingAttributes.Color = System.Windows.Media.Color.FromArgb(230, 255, 30, 30);
                    s.DrawingAttributes.Width = s.DrawingAttributes.Width * this._minimizedScaleFactor * 2;
                    s.DrawingAttributes.Height = s.DrawingAttributes.Height * this._minimizedScaleFactor * 2;
                }
            }
        }

        #region DependencyProperties
        // Using a DependencyProperty as the backing store for TitleTextVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleTextVisibleProperty = DependencyProperty.Register("TitleTextVisible", typeof(bool), typeof(CollapsibleWebViewer), new UIPropertyMetadata(true));
        /// <summary>
        /// Bound from XAML to show or hide the title; default true.
        /// </summary>
        public bool TitleTextVisible
        {
            get { return (bool)this.GetValue(TitleTextVisibleProperty); }
            set { this.SetValue(TitleTextVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Collapsed.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CollapsedProperty = DependencyProperty.Register("Collapsed", typeof(bool), typeof(CollapsibleWebViewer), new UIPropertyMetadata(false));
        /// <summary>
        /// The CLR setter also writes the value to the item, but SetValue from bindings, styles or
        /// animations skips this setter and does not update the item.
        /// </summary>
        public bool Collapsed
        {
            get { return (bool)this.GetValue(CollapsedProperty); }
            set
            {
                // The item cast assumes Item is a WebNoteItem; a different item type makes the
                // cast yield null.
                this.SetValue(CollapsedProperty, value);
                (this.Item as WebNoteItem).Collapsed = value;
            }
        }

        // Using a DependencyProperty as the backing store for ThumbnailHeight.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ThumbnailHeightProperty = DependencyProperty.Register("ThumbnailHeight", typeof(double), typeof(CollapsibleWebViewer), new UIPropertyMetadata(0.0));
        /// <summary>
        /// Scaled height of the cropped page image; zero until OnDocumentCompleted has run.
        /// </summary>
        public double ThumbnailHeight
        {
            get { return (double)this.GetValue(ThumbnailHeightProperty); }
            set { this.SetValue(ThumbnailHeightProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LabelWidth.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LabelWidthProperty = DependencyProperty.Register("LabelWidth", typeof(double), typeof(CollapsibleWebViewer), new UIPropertyMetadata(0.0));
        /// <summary>
        /// Set by UpdateLableWidth to the item's width times its scale factor.
        /// </summary>
        public double LabelWidth
        {
            get { return (double)this.GetValue(LabelWidthProperty); }
            set { this.SetValue(LabelWidthProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PaneHeight.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PaneHeightProperty = DependencyProperty.Register("PaneHeight", typeof(double), typeof(CollapsibleWebViewer), new UIPropertyMetadata(0.0));
        /// <summary>
        /// Thumbnail height plus the scroll button height, set once the page has been rendered.
        /// </summary>
        public double PaneHeight
        {
            get { return (double)this.GetValue(PaneHeightProperty); }
            set { this.SetValue(PaneHeightProperty, value); }
        }
        #endregion

        #region Image Functions
        /// <summary>
        /// Runs when the browser has loaded the HTML: it sizes the browser to its content, renders
        /// and crops it, derives the thumbnail size, applies it and then disposes the browser.
        /// </summary>
        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Uses the MSHTML COM document behind the WinForms control to read element sizes after
            // layout.
            mshtml.IHTMLDocument2 htmlDocument = (mshtml.IHTMLDocument2)_browser.Document.DomDocument;
            // Measurement starts from the document's first child and walks its siblings, keeping
            // the largest clientWidth and clientHeight.
            mshtml.HTMLCommentElement comment = (mshtml.HTMLCommentElement)((mshtml.HTMLDocument)htmlDocument.body.document).firstChild;

            int maxHeight = comment.clientHeight;
            int maxWidth = comment.clientWidth;

            // Only siblings of the first child are visited; nested elements are not measured.
            while (comment.nextSibling != null)
            {
                comment = (mshtml.HTMLCommentElement)comment.nextSibling;

                if (maxHeight < comment.clientHeight)
                    maxHeight = comment.clientHeight;

                if (maxWidth < comment.clientWidth)
                    maxWidth = comment.clientWidth;
            }
            // If either measured size is zero, the initial 500 by 800 size is used; otherwise the
            // measured size is used, and then each side is raised to at least the initial size. A
            // measured 300 by 1200 ends as 500 by 1200.
            if (maxHeight == 0 || maxWidth == 0)
            {
                _browser.Height = INITIAL_BROWSER_HEIGHT;
                _browser.Width = INITIAL_BROWSER_WIDTH;
            }
            else
            {
                _browser.Height = maxHeight;
                _browser.Width = maxWidth;
            }

            _browser.Height = Math.Max(_browser.Height, INITIAL_BROWSER_HEIGHT);
            _browser.Width = Math.Max(_browser.Width, INITIAL_BROWSER_WIDTH);

            // The render and the crop start from the browser size set above, which is at least
            // the initial size.
            Bitmap bitmap = new Bitmap(_browser.Width, _browser.Height);

            // Actual initial height and with of browser needed for high pixel densitiy
            Rectangle bounds = new Rectangle(0, 0, _browser.Width, _browser.Height);
            // DrawToBitmap paints the control at its current size into the new bitmap, which
            // defaults to 32-bit ARGB.
            _browser.DrawToBitmap(bitmap, bounds);

            // Dispatcher.Invoke blocks until the crop has run at ApplicationIdle priority, so the
            // cropped bitmap is ready for the lines after it.
            this.Dispatcher.Invoke(new Action (
                delegate
                {
                    bitmap = CropAdvanced(bitmap);
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            // Calculate thumbnail size
            this._minimizedScaleFactor = CalculateThumbnailScaleFactor(bitmap.Width, bitmap.Height);
            (Item as WebNoteItem).Width = bitmap.Width * _minimizedScaleFactor;
            // With a cropped 410 by 1210 bitmap, the factor is 200 / 1210 ≈ 0.165, giving an item
            // width of about 67.8 and a thumbnail height of 200.
            ThumbnailHeight = bitmap.Height * _minimizedScaleFactor;

            // Set initial overall height
            (Item as WebNoteItem).Height = ThumbnailHeight + uxTitleDefinition.Height.Value + uxScrollButton.Height;
            // The item height adds the title row and the scroll button to the thumbnail, while the
            // pane leaves out the title. A note loaded collapsed is then slid up by the thumbnail
            // height with a zero-length animation, whose completion sets the collapsed height.
            PaneHeight = ThumbnailHeight + uxScrollButton.Height;

            // if the item loaded is collapsed, we adjust the translate transfomr
            if (this.Collapsed)
                this.AnimateContentStackPanel(0, -ThumbnailHeight, OnCollapsedCompleted, 0);

            // Runs after the item width is set, since the label width is derived from it.
            UpdateLableWidth();

            // Release GDI resources
            IntPtr hBitmap = IntPtr.Zero;
            BitmapSource bitmapSource = null;

            // The GDI handle from GetHbitmap is released in the finally block, so it is freed even
            // when conversion to a WPF BitmapSource throws.
            try
            {
                // GetHbitmap allocates an unmanaged bitmap that the garbage collector does not
                // free.
                hBitmap = bitmap.GetHbitmap();

                // The source is sized to the cropped bitmap's pixel size; the visual scaling to
                // thumbnail size comes from the layout, not from this conversion.
                bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromWidthAndHeight(bitmap.Width, bitmap.Height));
                // No cropping here, otherwise we'd get fat strokes and content!
            }
            finally
            {
                // If GetHbitmap itself threw, the handle is still zero and nothing is deleted.
                if (hBitmap != IntPtr.Zero)
                {
                    DeleteObject(hBitmap);
                }
            }

            // Create brush style in thumbnail mode
            this.uxContentCanvas.Background = new ImageBrush(bitmapSource);

            // Dispose the web browser
            _browser.Dispose();
        }

        /// <summary>
        /// Writes the note's title to the trace output when the browser reports that it has been
        /// disposed.
        /// </summary>
        void OnBrowserDisposed(object sender, EventArgs e)
        {
            Trace.WriteLine("Disposed: " + (Item as WebNoteItem).Title);
        }

        /// <summary>
        /// Toggles collapse, raises the viewer above the others and slides the content up or down.
        /// </summary>
        private void OnScrollElementClick(object sender, RoutedEventArgs e)
        {
            // Toggle the collapsed state
            this.Collapsed = !Collapsed;

            // Make this viewer topmost and top zIndex
            MainView.Instance.uxWallView.BringViewerToTop(this);

            // Collapsing slides from 0 to minus the thumbnail height, and the completion handler
            // sets the collapsed height. Expanding first sets the full height so the content has
            // room, then slides back to 0.
            if (this.Collapsed)
            {
                // Animate the transform
                this.AnimateContentStackPanel(0, -ThumbnailHeight, OnCollapsedCompleted);
            }
            else
            {
                // the setting of the height is done when the animation completes
                (Item as WebNoteItem).Height = ThumbnailHeight + uxTitleDefinition.Height.Value + uxScrollButton.Height;
                this.AnimateContentStackPanel(-ThumbnailHeight, 0, OnOpenCompleted);
            }
        }

        /// <summary>
        /// Open the URL in the browser to which the image points.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOpenSourceClick(object sender, RoutedEventArgs e)
        {
            // Opens the source only when there is an item and a source.
            if (this.Item != null && HasSource)
            {
                try
                {
                    // Process.Start hands the source to the shell, which opens a URL in the
                    // default browser.
                    System.Diagnostics.Process.Start(this.Source);
                }
                catch (Exception ex)
                {
                    // A failed start is only logged as a warning, and the click is otherwise
                    // ignored.
                    Trace.TraceWarning(String.Format("Failed to open {0} because of {1}",
                        this.Source, ex));
                }
            }
        }

        /// <summary>
        /// Called on each animation tick so the item height tracks the slide.
        /// </summary>
        private void OnCurrentTimeInvalidated(object sender, EventArgs e)
        {
            // Y runs from 0 to minus the thumbnail height. With a 200 thumbnail, a 30 title row
            // and a 20 button, the height goes from 250 at Y = 0 to 150 at Y = -100 and 50 at Y =
            // -200.
            double click = (uxStackPanel.RenderTransform as TranslateTransform).Y;
            (Item as WebNoteItem).Height = ThumbnailHeight + click + uxTitleDefinition.Height.Value + uxScrollButton.Height;
        }

        /// <summary>
        /// Sets the final expanded height: thumbnail, title row and scroll button.
        /// </summary>
        void OnOpenCompleted(object sender, EventArgs e)
        {
            (Item as WebNoteItem).Height = ThumbnailHeight + uxTitleDefinition.Height.Value + uxScrollButton.Height;
        }

        /// <summary>
        /// Sets the final collapsed height: title row and scroll button only.
        /// </summary>
        void OnCollapsedCompleted(object sender, EventArgs e)
        {
            (Item as WebNoteItem).Height = uxTitleDefinition.Height.Value + uxScrollButton.Height;
        }
        #endregion

        /// <summary>
        /// Single-Touch-Down event.
        /// </summary>
        /// <param name="sender">Information about the sender.</param>
        /// <param name="e">Information about the stroke touch.</param>
        private void OnTabOnViewer(object sender, SingleTapRoutedEventArgs e)
        {
            // Taps on a collapsed note do not change edit mode.
            if (!this.Collapsed)
                this.EditMode = !this.EditMode;
        }

        /// <summary>
        /// Leaves edit mode from the check button.
        /// </summary>
        private void OnCheckButtonClick(object sender, TouchEventArgs e)
        {
            this.EditMode = false;
            // Marking the touch handled stops it from routing on to elements further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// Switches the viewer between its thumbnail state and its edit state whenever EditMode
        /// changes.
        /// </summary>
        private void OnEditStateChanged(object sender, EventArgs e)
        {
            // Leaving edit mode restores scale 1 and the full height, hides the control panel and
            // makes the note's connections active. Entering it sets the container scale to the
            // inverse of the thumbnail factor, so 0.25 gives 4, drops the scroll button from the
            // height, shows the panel and makes the connections inactive.
            if (!this.EditMode)
            {
                // Deactivae the translation animation
                this.MetaContainerScaleFactor = 1;
                (Item as WebNoteItem).Height = ThumbnailHeight + uxTitleDefinition.Height.Value + uxScrollButton.Height;

                // Freeze transform again
                this.FreezeTransformation = false;

                // Hide the control panel
                (this.Resources["DisableControlPanel"] as Storyboard).Begin();
                this.uxTitleLabel.FontWeight = System.Windows.FontWeights.Normal;

                // The connection state follows the edit state: active outside edit mode here,
                // inactive inside it below.
                MainView.Instance.uxWallView.ViewModel.SetAllConnectionsActive(this.Item);
            }
            else
            {
                // Activate the translation animation
                this.MetaContainerScaleFactor = 1 / _minimizedScaleFactor;
                (Item as WebNoteItem).Height = ThumbnailHeight + uxTitleDefinition.Height.Value;

                // Unfreeze Transformation
                this.FreezeTransformation = true;

                // Show the control panel
                (this.Resources["EnableControlPanel"] as Storyboard).Begin();
                // A bold title marks a note that is in edit mode.
                this.uxTitleLabel.FontWeight = System.Windows.FontWeights.Bold;

                // Connections of this item are set inactive while it is being edited.
                MainView.Instance.uxWallView.ViewModel.SetAllConnectionsInactive(this.Item);
            }

            // Runs for both branches, since the item width or scale may have changed.
            UpdateLableWidth();
        }

        /// <summary>
        /// Keeps the label as wide as the note is drawn on screen.
        /// </summary>
        private void UpdateLableWidth()
        {
            // A 67.8 wide item at scale 2 gives a label width of 135.6.
            this.LabelWidth = (this.Item as WebNoteItem).Width * (this.Item as WebNoteItem).ScaleFactor;
        }

        #region "Callbacks/Eventhandler"
        // Observe the selection state and disable scroll button in case of selection mode
        private void OnSelectionStateChanged(object sender, EventArgs e)
        {
            // Selection disables the scroll button, so collapsing is not possible while selected.
            this.uxScrollButton.IsEnabled = !this.Selected;
        }
        #endregion

        #region "Calculation Helpers"

        /// <summary>
        /// Estimates the browser size before the page is rendered, from the pixel sizes of the
        /// note's images.
        /// </summary>
        private Rectangle GetSize(string code)
        {
            WebString web = new WebString(code);
            // Starts from the initial 500 by 800 size, so images smaller than that do not shrink
            // the estimate.
            Rectangle rect = new Rectangle(0, 0, INITIAL_BROWSER_WIDTH, INITIAL_BROWSER_HEIGHT);

            // Each side grows to the largest image width or height found. Images of 640 by 480 and
            // 300 by 900 give 640 by 900, and then 690 by 950 after the padding below.
            foreach (WebString tag in web.GetImageTags())
            {
                string imgSrc = tag.GetPath("src");

                if (!imgSrc.Contains("http://"))
                {
                    imgSrc = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\" + imgSrc;
                }
                else
                {
                    Trace.WriteLine("Wrong URL in WebViewer - Should not happen!");
                }

                // DelayCreation with no caching reads only what is needed for PixelWidth and
                // PixelHeight; a missing or unreadable file makes this throw out of the
                // constructor.
                BitmapFrame _bf = BitmapFrame.Create(new Uri(imgSrc), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                if (rect.Width < _bf.PixelWidth) rect.Width = _bf.PixelWidth;
                if (rect.Height < _bf.PixelHeight) rect.Height = _bf.PixelHeight;
            }

            // Adds 50 pixels to each side.
            rect.Width += 50;
            rect.Height += 50;

            return rect;
        }

        /// <summary>
        /// Scales the longer side to MAX_SIDE_LENGTH: 800 by 400 gives 200 / 800 = 0.25, and equal
        /// sides use the height.
        /// </summary>
        private double CalculateThumbnailScaleFactor(double width, double height)
        {
            // This formula makes sure the larger side of a note will always be < MAX_SIDE_LENGTH in minimized mode
            if (width > height)
                return MAX_SIDE_LENGTH / width;
            else
                return MAX_SIDE_LENGTH / height;
        }

        /// <summary>
        /// Thumbnail length of the longer side, in device-independent units.
        /// </summary>
        private const int MAX_SIDE_LENGTH = 200;

        /// <summary>
        /// Minimum browser size, used as the starting size in GetSize and as the floor and fallback
        /// in OnDocumentCompleted.
        /// </summary>
        private int INITIAL_BROWSER_WIDTH = 500;
        private int INITIAL_BROWSER_HEIGHT = 800;
        /// <summary>
        /// Thumbnail scale factor, zero until OnDocumentCompleted sets it; ink restyling, title
        /// visibility and edit mode read it.
        /// </summary>
        private double _minimizedScaleFactor;

        // This is the webbrowser object loaded with the original HTML source
        private System.Windows.Forms.WebBrowser _browser = new WebBrowser();
        #endregion

        #region Stroke cropping

        /// <summary>
        /// Drops tiny strokes, then treats a scratch-out drawn over existing ink as an eraser.
        /// </summary>
        private void OnStrokeCollected(object sender, StrokeCollectedEventArgs e)
        {
            // Strokes with fewer than three points are removed, but the scratch-out check below
            // still runs on them.
            if (e.Stroke.StylusPoints.Count < 3)
            {
                uxInkCanvas.Strokes.Remove(e.Stroke);
            }

            // The first stroke in a note is always gestured lasso
            if (uxInkCanvas.Strokes.Count > 1 &&
                SimpleInkGestureInterpreter.IsScratchoutGesture(e.Stroke))
            {
                // Strokes to erase are collected first, because removing from Strokes while
                // enumerating it would break the enumeration.
                List<Stroke> strokesToDelete = new List<Stroke>();

                // Every other stroke that intersects the scratch-out is marked for deletion.
                foreach (Stroke s in uxInkCanvas.Strokes)
                {
                    if (!s.Equals(e.Stroke) &&
                        InkUtilities.GetIntersection(s, e.Stroke))
                    {
                        strokesToDelete.Add(s);
                    }
                }

                // The scratch-out stroke is removed only if it hit something; a scratch-out over
                // empty space stays as ink.
                if (strokesToDelete.Count > 0)
                    uxInkCanvas.Strokes.Remove(e.Stroke);

                // Removing these strokes raises CollectionChanged on the bound collection, which
                // updates the item's strokes.
                foreach (Stroke s in strokesToDelete)
                    uxInkCanvas.Strokes.Remove(s);
            }
        }

        /// <summary>
        /// Trims white columns on the right and white rows at the bottom, reading pixels one by one
        /// with GetPixel.
        /// </summary>
        private System.Drawing.Bitmap CropStandard(Bitmap bitmap)
        {
            // The rightmost 17 columns are always excluded from the search and from the result.
            Rectangle largest = new Rectangle(0, 0,
                bitmap.Width - 17, bitmap.Height);
            Rectangle small = new Rectangle(0, 0,
                bitmap.Width - 17, bitmap.Height);

            // Only opaque white counts as empty: ColorsDiffer compares all four channels, alpha
            // included.
            System.Drawing.Color emptyColor = System.Drawing.Color.White;

            // Columns are scanned from right to left. Each all-white column x sets the width to x;
            // the first column with content adds 10 pixels of padding. With columns 499 to 300
            // white and 299 not, the width becomes 300 and then 310.
            for (int x = small.Width - 1; x >= 0; x--)
            {
                bool match = true;

                for (int y = small.Height - 1; y >= 0; y--)
                {
                    if (ColorsDiffer(emptyColor, bitmap.GetPixel(x, y)))
                    {
                        match = false;
                        break;
                    }
                }

                // Continuing after a match keeps shrinking until content is found.
                if (match)
                {
                    small.Width = x;
                    continue;
                }
                else
                {
                    // The width is x + 1 here, because the previous white column set it, so the
                    // result keeps 10 pixels of white past the content.
                    small.Width += 10;
                    break;
                }
            }

            // Padding can overshoot the uncropped width, so the width is clamped back to it.
            if (small.Width > largest.Width)
                small.Width = largest.Width;

            // Rows are scanned bottom-up within the already narrowed width, using the same shrink
            // and pad rule.
            for (int y = small.Height - 1; y >= 0; y--)
            {
                bool match = true;

                for (int x = small.Width - 1; x >= 0; x--)
                {
                    if (ColorsDiffer(emptyColor, bitmap.GetPixel(x, y)))
                    {
                        match = false;
                        break;
                    }
                }

                if (match)
                {
                    small.Height = y;
                    continue;
                }
                else
                {
                    small.Height += 10;
                    break;
                }
            }

            if (small.Height > largest.Height)
                small.Height = largest.Height;

            // Clone copies the chosen region into a new bitmap.
            return bitmap.Clone(small, bitmap.PixelFormat);
        }

        /// <summary>
        /// Same trimming as CropStandard, but it reads the pixels from one locked copy of the
        /// bitmap's bytes instead of calling GetPixel. An all-white bitmap, which would shrink to
        /// zero, keeps the full uncropped size instead.
        /// </summary>
        private System.Drawing.Bitmap CropAdvanced(Bitmap bitmap)
        {
            // As in CropStandard, the rightmost 17 columns are excluded.
            Rectangle largest = new Rectangle(0, 0,
                bitmap.Width - 17, bitmap.Height);
            Rectangle small = new Rectangle(0, 0,
                bitmap.Width - 17, bitmap.Height);

            System.Drawing.Color emptyColor = System.Drawing.Color.White;

            // The whole bitmap is locked read-only and its bytes are copied to a managed array;
            // UnlockBits follows both scans.
            Rectangle tmp = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // This double speed cropping method is from here: http://stackoverflow.com/questions/4607281/improving-the-performance-of-cloning-bitmaps
            System.Drawing.Imaging.BitmapData bmpData = bitmap.LockBits(tmp,
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                bitmap.PixelFormat);
            // Scan0 points to the first row of the locked pixel data.
            System.IntPtr ptr = bmpData.Scan0;
            // Stride may be negative for bottom-up bitmaps, so its absolute value is used to size
            // the copy.
            int numBytes = (Math.Abs(bmpData.Stride)) * bitmap.Height;
            byte[] rgbValues = new byte[numBytes];
            System.Runtime.InteropServices.Marshal.Copy(ptr, rgbValues, 0, numBytes);

            // The same right-to-left column scan as in CropStandard, using byte lookups.
            for (int x = small.Width - 1; x >= 0; x--)
            {
                bool match = true;

                for (int y = small.Height - 1; y >= 0; y--)
                {
                    // Get color (Arrray is a 1d representation per row)
                    int idx = GetIndexInImageArray(bitmap.Width, x, y);

                    // A pixel is empty only when all four bytes are 255, which in 32-bit ARGB
                    // memory order means opaque white.
                    if (rgbValues[idx] != 255 || rgbValues[idx + 1] != 255 ||
                        rgbValues[idx + 2] != 255 || rgbValues[idx + 3] != 255)
                    {
                        match = false;
                        break;
                    }
                }

                // A white column moves the right edge in to x.
                if (match)
                {
                    small.Width = x;
                    continue;
                }
                else
                {
                    // Padding is added after the first column with content.
                    small.Width += 10; // Add spacing
                    break;
                }
            }

            // The width is clamped to the uncropped width, and a width of zero, from a page with
            // no content, resets it to that width.
            if (small.Width > largest.Width)
                small.Width = largest.Width;
            // A zero width would make the Clone below fail, so the full width is kept instead.
            if (small.Width == 0)
                small.Width = largest.Width;

            // Rows are scanned bottom-up within the new width, and height gets the same padding,
            // clamp and zero rules.
            for (int y = small.Height - 1; y >= 0; y--)
            {
                bool match = true;

                for (int x = small.Width - 1; x >= 0; x--)
                {
                    // Get color (Arrray is a 1d representation per row)
                    int idx = GetIndexInImageArray(bitmap.Width, x, y);

                    if (rgbValues[idx] != 255 || rgbValues[idx + 1] != 255 ||
                        rgbValues[idx + 2] != 255 || rgbValues[idx + 3] != 255)
                    {
                        match = false;
                        break;
                    }
                }

                if (match)
                {
                    small.Height = y;
                    continue;
                }
                else
                {
                    small.Height += 10; // Add spacing
                    break;
                }
            }

            // Unlocked before Clone, which needs the bitmap's bits to be unlocked.
            bitmap.UnlockBits(bmpData);

            if (small.Height > largest.Height)
                small.Height = largest.Height;
            if (small.Height == 0)
                small.Height = largest.Height;

            return bitmap.Clone(small, bitmap.PixelFormat);
        }

        /// <summary>
        /// Maps pixel (x, y) to the first of its four bytes, counting width × 4 bytes per row; for
        /// a 500-pixel-wide bitmap, (2, 1) gives (500 + 2) × 4 = 2008.
        /// </summary>
        private int GetIndexInImageArray(int width, int x, int y)
        {
            // This matches the row layout when each pixel takes four bytes and rows have no
            // padding, as for 32-bit bitmaps.
            return (width * y + x) * 4;
        }

        /// <summary>
        /// True when any of alpha, red, green or blue differ.
        /// </summary>
        private bool ColorsDiffer(System.Drawing.Color c1, System.Drawing.Color c2)
        {
            return (c1.A != c2.A || c1.R != c2.R ||
                    c1.G != c2.G || c1.B != c2.B);
        }
        #endregion

        #region Animations
        // This is used to animate the transform of the WebNote
        // Its the only animation to rely on that manipulates the actual layout (besided the connectionviewer)
        private void AnimateContentStackPanel(double from, double to, EventHandler OnCompleted, double duration = 0.4)
        {
            // Animates the Y offset of the stack panel's TranslateTransform. A duration of 0 jumps
            // straight to the end value and still raises Completed.
            DoubleAnimation animation = new DoubleAnimation(
                from,
                to,
                new Duration(TimeSpan.FromSeconds(duration)));

            // Completed sets the final height for the direction of the slide.
            animation.Completed += OnCompleted;
            // Each tick updates the item height from the current offset through
            // OnCurrentTimeInvalidated.
            animation.CurrentTimeInvalidated += OnCurrentTimeInvalidated;

            // Circle ease in and out: the slide starts and ends slowly, and starting a new
            // animation replaces the one that is running.
            CircleEase c_ease = new CircleEase();
            c_ease.EasingMode = EasingMode.EaseInOut;
            animation.EasingFunction = c_ease;

            (uxStackPanel.RenderTransform as TranslateTransform).BeginAnimation(TranslateTransform.YProperty, animation);
        }
        #endregion
    }
}
