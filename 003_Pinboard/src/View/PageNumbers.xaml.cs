/*
 * Places one text label per page of the bound page manager on the uxPageNumbers canvas, each at a
 * fixed margin from the top-left corner of its page's grid cell. Labels are rebuilt when the
 * control loads, when the page manager is replaced, and when Pages changes in any way other than
 * an addition; they are cleared on unload. All labels share one ScaleTransform holding the inverse
 * of the content's scale, so they keep a steady on-screen size while the content zooms.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;

namespace Pinboard.View
{
    /// <summary>
    /// This control displays page numbers
    /// </summary>
    public partial class PageNumbers : UserControl
    {
        #region Constants

        /// <summary>
        /// Offsets in canvas units from a page's top-left corner to its label.
        /// </summary>
        private const double _topMargin = 10;
        private const double _leftMargin = 20;

        #endregion Constants

        #region Dependency Properties

        /// <summary>
        /// Every label uses this one instance as its RenderTransform, so changing its scale resizes
        /// all existing labels at once without rebuilding them.
        /// </summary>
        private readonly ScaleTransform _inverseScaleTransform = new ScaleTransform();

        /// <summary>
        /// PageManager  dependency property
        /// </summary>
        public static readonly DependencyProperty PageManagerProperty =
            DependencyProperty.Register("PageManager", typeof(PageManagerViewModel), typeof(PageNumbers), new UIPropertyMetadata(null, OnPageManagerChanged));

        /// <summary>
        /// ContentTransformation dependency property (keeps the page numbers unaffected by scale/translation of the content)
        /// </summary>
        public static readonly DependencyProperty ContentTransformationProperty =
            DependencyProperty.Register("ContentTransformation", typeof(Transform), typeof(PageNumbers), new UIPropertyMetadata(null, OnContentTransformationChanged));

        #endregion Dependency Properties

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public PageNumbers()
        {
            InitializeComponent();

            // Init and DeInit can also run from a PageManager change, so both are written to
            // tolerate repeated calls.
            Loaded += (_, __) => Init();
            Unloaded += (_, __) => DeInit();
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Gets or sets PageManager
        /// </summary>
        public PageManagerViewModel PageManager
        {
            get => (PageManagerViewModel) GetValue(PageManagerProperty);
            set => SetValue(PageManagerProperty, value);
        }

        /// <summary>
        /// Gets or sets ContentTransformation
        /// </summary>
        public Transform ContentTransformation
        {
            get => (Transform) GetValue(ContentTransformationProperty);
            set => SetValue(ContentTransformationProperty, value);
        }

        #endregion Public Properties

        #region Dependency Properties CallBack

        private static void OnPageManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (PageNumbers) d;

            // DeInit below reads PageManager, which already holds the new manager, so the handler
            // on the old Pages collection has to be removed here.
            if (e.OldValue is PageManagerViewModel oldManager)
            {
                oldManager.Pages.CollectionChanged -= self.OnPagesCollectionChanged;
            }

            self.DeInit();
            self.Init();
        }

        private static void OnContentTransformationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (PageNumbers) d;
            if (self.ContentTransformation != null)
            {
                // Example: a content scale factor of 2 gives ScaleX and ScaleY of 0.5. A null
                // transform leaves the previous inverse scale unchanged.
                var scale = MatrixHelper.GetScaleFactor(self.ContentTransformation);
                self._inverseScaleTransform.ScaleY = self._inverseScaleTransform.ScaleX = 1 / scale;
            }
        }

        #endregion

        /// <summary>
        /// Initialize
        /// </summary>
        public void Init()
        {
            // We wire this up here because we want to deal with content being added dynamically rather than in hte initial xaml
            if (PageManager != null)
            {
                // Removing the handler before adding it keeps a single subscription when Init runs
                // from both Loaded and a PageManager change.
                PageManager.Pages.CollectionChanged -= OnPagesCollectionChanged;
                PageManager.Pages.CollectionChanged += OnPagesCollectionChanged;
                CreatePageNumberViews();
            }
        }

        /// <summary>
        /// De-Initializa
        /// </summary>
        public void DeInit()
        {
            if (PageManager != null)
            {
                PageManager.Pages.CollectionChanged -= OnPagesCollectionChanged;
            }

            uxPageNumbers.Children.Clear();
        }

        private void CreatePageNumberViews()
        {
            uxPageNumbers.Children.Clear();

            // Requires a non-null PageManager; Init checks this before calling.
            foreach (var page in PageManager.Pages)
            {
                AddPageNumber(page);
            }
        }

        private void AddPageNumber(PageModel page)
        {
            var pageWidth = PageManager.PageWidth;
            var pageHeight = PageManager.PageHeight;

            // A missing resource, or one that is not a double, falls back to the system message
            // font size or to full opacity.
            var pageNumberBlock = new TextBlock
            {
                Foreground = TryFindResource("PageNumbers_ColorBrush") as Brush,
                FontFamily = TryFindResource("PageNumbers_FontFamily") as FontFamily,
                FontSize = TryFindResource("PageNumbers_FontSize") as double? ?? SystemFonts.MessageFontSize,
                Opacity = TryFindResource("PageNumbers_Opacity") as double? ?? 1.0,
                RenderTransform = _inverseScaleTransform
            };

            // The label text follows the page's Name through the binding, so a renamed page can
            // update its label without a rebuild.
            pageNumberBlock.SetBinding(TextBlock.TextProperty, new Binding("Name") { Source = page });

            // Example: Column 2 with PageWidth 800 gives Left 1620; Row 1 with PageHeight 600
            // gives Top 610.
            Canvas.SetLeft(pageNumberBlock, (page.Column * pageWidth) + _leftMargin);
            Canvas.SetTop(pageNumberBlock, (page.Row * pageHeight) + _topMargin);

            uxPageNumbers.Children.Add(pageNumberBlock);
        }

        private void OnPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // For an Add, only the first new item gets a label, appended after the existing ones;
            // any other action, such as a remove, move, replace or reset, rebuilds every label
            // from the current collection.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewItems.Count > 0)
            {
                var page = e.NewItems[0] as PageModel;

                AddPageNumber(page);
                return;
            }
            else
            {
                CreatePageNumberViews();
            }
        }
    }
}
