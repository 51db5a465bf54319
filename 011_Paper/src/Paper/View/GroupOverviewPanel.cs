/*
 * Adapts GroupItemPanel for an overview: page tiles and their viewbox accept hit testing, and they
 * show small page numbers instead of large ones. A tap navigates back through the main window's
 * NavigationHelper, and IsTemporary decides which back-navigation call is used.
 */
namespace Paper.View
{
    using Paper.StreamingPages;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    class GroupOverviewPanel : GroupItemPanel
    {
        public Boolean IsTemporary { get; set; }

        protected override StreamingPage CreateStreamingPage(ViewModel.PageViewModel page) {
            StreamingPage p = base.CreateStreamingPage(page);
            p.IsHitTestVisible = true;
            p.SmallPageNumberVisible = true;
            p.LargePageNumberVisible = false;
            return p;
        }

        protected override Viewbox CreateViewbox()
        {
            Viewbox vb = base.CreateViewbox();
            vb.IsHitTestVisible = true;
            return vb;
        } 

        protected override void OnTap(object sender, RoutedEventArgs e)
        {
            // Temporary overviews call NavigateBackFromTempGroupOverviewPanel with both flags
            // true; regular ones call NavigateBackFromGroupOverviewPanel.
            if (IsTemporary)
            {
                (Application.Current.MainWindow as MainWindow).NavigationHelper.NavigateBackFromTempGroupOverviewPanel(true, true);
            }
            else
            {
                (Application.Current.MainWindow as MainWindow).NavigationHelper.NavigateBackFromGroupOverviewPanel(true);
            }
        }
    }
}
