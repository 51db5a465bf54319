/*
 * Partial MainWindow logic that keeps the page background brushes in step with the session
 * document, sets up preprocessing for each touch, pen and mouse device, and turns long-downs,
 * single taps and gestures into tool menus or a paste menu. A clipboard polling tick sets
 * _clipboardDataAvailable, and ShowPasteMenu reads it, so a paste menu appears only while pastable
 * data exists. Page animation and overview events hide and re-show the history regions and refresh
 * the navigation commands; _pageManagerInitializing suppresses the region refresh until the first
 * animation completes. Window closing asks the session whether to continue, records telemetry,
 * then disposes and shuts down. Keyboard shortcuts cover saving, undo/redo and diagnostic views.
 */
using Authentication;
using InputFramework;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Behaviors.PreProcessing;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Input;
using InputFramework.MultiUserControls.Input.Tools;
using InputFramework.MultiUserControls.Ink.Tools.Select;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.SystemInfo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using InputFramework.WPFDevices.PreProcessing;
using InputFramework.WPFDevices.PreProcessing.Default;
using InterchangeFormat;
using Licensing;
using RemoteCollaboration;
using Qualadex.AppMenu;
using Qualadex.AppMenu.AppMenuContentManager;
using Qualadex.Model;
using Qualadex.PageManagement;
using Qualadex.Performance;
using Qualadex.Properties;
using Qualadex.Resources.i18n;
using Qualadex.ToolMenu;
using Qualadex.Utilities;
using Qualadex.Utilities.Importer.Paste;
using Qualadex.UndoRedo;
using Qualadex.UndoRedo.Visualization;
using Qualadex.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DispatcherTimer = System.Windows.Threading.DispatcherTimer;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using TouchEventArgs = System.Windows.Input.TouchEventArgs;
using Color = System.Windows.Media.Color;
using Size = System.Windows.Size;
using Telemetry;
using SelectionContextMenu = Qualadex.Tools.SelectTool.SelectionContextMenu;
using System.Threading;
using SystemThreadTimer = System.Threading.Timer;

namespace Qualadex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : FrameworkWindow, IComponentConnector
    {
		#region Members

		/// <summary>
		/// Setup the text for the page background
		/// </summary>
		private void UpdatePageBackgroundViewport()
		{
			//this is a hack for the case, that we change frombackground to a whiteboard to a ws file
			Rect definition = (Rect)this.FindResource("PageDefinition");
			// Both brushes are first reset to the PageDefinition resource rect, so a viewport
			// fitted for an earlier document's background does not carry over when the document
			// changes or has none.
			this.uxPageFrameBrush.Viewport = this.uxPageBackgroundBrush.Viewport = definition;

			//wenn docuemnt != null hole dir die default grŲŖe, ansonsten behalte sie
			if (this.Session?.Document != null)
			{
				try
				{
					// FitBackgroundImageIntoPages supplies the tile size for the background; an
					// empty Size means the PageDefinition viewport set above stays in place.
					Size size = this.Session.Document.FitBackgroundImageIntoPages();
					if (!size.IsEmpty)
					{
						// new Rect(size) anchors the tile at (0,0); for example, a size of 800x600
						// gives Rect(0,0,800,600). Only the background brush is resized, and the
						// frame brush keeps PageDefinition.
						this.uxPageBackgroundBrush.Viewport = new Rect(size);
					}
				}
				catch (Exception e)
				{
					// A failure is only traced, which leaves the default viewport from the first
					// step active.
					Trace.TraceWarning($"Failed to set background: {e}");
				}
			}

		}

        /// <summary>
        /// This method updates the page background image either to a se page background or to the default by querying the 
        /// this.Session.Document.PageBackground property. This princicpal property is updated on all related events by the DocumentVM class
        /// </summary>
        private bool UpdatePageBackground()
        {
            // Precondition: callers may only use this once a session with a loaded document
            // exists; otherwise it throws instead of showing a background.
            if (this.Session == null)
                throw new InvalidOperationException("Session is null");

            if (this.Session.Document == null)
                throw new InvalidOperationException("Session.Document is null");

            // The standard background is fetched before the comparison because it is the fallback
            // both for a null PageBackground and for an assignment that throws.
            BitmapImage pageBackground = (BitmapImage)this.FindResource("StandardPageBackground");

            //update only when changed
            if (this.Session.Document.PageBackground != this.uxPageBackgroundBrush.ImageSource)
            {
                if (this.Session.Document.PageBackground == null)
                {
                    // A document without its own background shows the standard page image.
                    this.uxPageBackgroundBrush.ImageSource = pageBackground;
                }
                else
                {
                    try
                    {
                        this.uxPageBackgroundBrush.ImageSource = this.Session.Document.PageBackground;
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError($"Cannot load set page background: {ex}");
                        // If the document's image cannot be assigned, the standard image is used
                        // and the error is only traced.
                        this.uxPageBackgroundBrush.ImageSource = pageBackground;
                    }
                }
            }

            // The viewport is refreshed on every call, including when the image reference was
            // unchanged, so it always matches the current document.
            UpdatePageBackgroundViewport();
            // The result is always true; both precondition failures throw instead of returning
            // false.
            return true;
        }
        #endregion

        #region Handle elements from Touch and Pressure composition

        #region Event Handlers for direct InkInputManager Commands
        /// <summary>
        /// This method is called when a new Device is added to the Composition
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Event Arguments</param>
        private void OnInkDeviceAdded(object sender, InputDeviceHandlerEventArgs e)
		{
            // Registers the device in the shared InputDeviceColorScheme first. A hidden tool menu
            // (showMenu false) is then built for it at the current page centre, or at (0,0) when
            // no page exists, and the session finally records the device by its DeviceID.
            var color = InputDeviceColorScheme.Instance.Add(e.Device.Device);

            //Updating the FingerMenuTools
            this.uxToolMenuCanvas.CreateToolMenu(this.PageManager?.CurrentPage != null ? this.PageManager.GetPageCenter(this.PageManager.CurrentPage) : new Point(0d, 0d), e.Device.Device, false);
			
            Session.AddInputDevice(e.Device.Device.DeviceUID.DeviceID);
        }

		#endregion Event Handlers for InkInputManager

		#region WPF Touch Preprocessing

		private void OnWPFTouchDeviceAdded(object sender, WPFTouchPointDevice wpfTouchDevice)
		{
            var useGridSnapping = GalroTixLicense.Config.IsDisplayModeEnabled;

			// Mouse devices get a MousePreProcessor; every other device type (pen, multi-touch)
			// gets a DefaultPreProcessor.
			if (wpfTouchDevice.DeviceType != InputFramework.DeviceDriver.DeviceType.Mouse)
			{
				// Long-down fires while the contact is still down (LongDownEventOnlyOnUp false)
				// after the configured timeout. The single-tap window uses the system stylus
				// double-tap time, and the movement tolerance differs between touch and pen.
				DefaultPreProcessor preprocessor = new DefaultPreProcessor(wpfTouchDevice, null)
				{
					LongDownEventOnlyOnUp = false,
					DELAY_TIMEOUT_MS = Settings.Default.LongDownTimeout,
                    SINGLETAP_TIMEOUT_MS = (int)WindowsSystemParameters.StylusDoubleTapTimeThreshold.TotalMilliseconds,
                    PIXEL_THRESHOLD = (wpfTouchDevice.DeviceType == InputFramework.DeviceDriver.DeviceType.MultiTouch) ? Qualadex.Properties.Settings.Default.LongDownPixelThreshold_Touch : Qualadex.Properties.Settings.Default.LongDownPixelThreshold_Pen
				};
				wpfTouchDevice.PreProcessor = preprocessor;
				// The preprocessor is assigned to the device before Activate, so the activated
				// instance is the one the rest of this method configures.
				wpfTouchDevice.PreProcessor.Activate();
            }
			else
			{
                // These mouse settings are static, so they apply to every MousePreProcessor. Each
                // added mouse rewrites them with the same values before its own instance is built.
                MousePreProcessor.PIXEL_THRESHOLD = Qualadex.Properties.Settings.Default.LongDownPixelThreshold_Mouse;
                MousePreProcessor.SINGLETAP_TIMEOUT_MS = (int)WindowsSystemParameters.StylusDoubleTapTimeThreshold.TotalMilliseconds;
                wpfTouchDevice.PreProcessor = new MousePreProcessor(wpfTouchDevice);
                wpfTouchDevice.PreProcessor.Activate();
			}

			// Only uxInkCanvas is registered for processing. The following types are added to the
			// ignore list so presses on selection handles, regions, hulls, menus and buttons are
			// excluded from this preprocessing.
			wpfTouchDevice.PreProcessor.ProcessedUIElements.Add(uxInkCanvas);
            wpfTouchDevice.PreProcessor.IgnoredUITypes.Add(typeof(SelectHandle));
            wpfTouchDevice.PreProcessor.IgnoredUITypes.Add(typeof(UserRegion));
            wpfTouchDevice.PreProcessor.IgnoredUITypes.Add(typeof(ConvexHull));

            // SelectionContextMenu
            wpfTouchDevice.PreProcessor.IgnoredUITypes.Add(typeof(SelectionContextMenu));

            // Buttons of ToolMenuButtons
            wpfTouchDevice.PreProcessor.IgnoredUITypes.Add(typeof(InputFramework.MultiUserControls.Controls.Button));

            wpfTouchDevice.PreProcessor.IgnoredUITypes.Add(typeof(DragSensitiveButton));

            wpfTouchDevice.PreProcessor.IgnoredUITypes.Add(typeof(PasteMenu));
        }

		private void OnLongDown(object sender, LongDownRoutedEventArgs e)
		{
            // A visible tool menu opens only outside overview mode and for a writable session;
            // with a null Session, the comparison with false fails and nothing happens.
            if (!_pageManager.OverviewModeEnabled && Session?.IsReadOnly == false)
			{
				ToolMenu.ToolMenu toolMenu = uxToolMenuCanvas.CreateToolMenu(e.PointScreen, e.Device, showMenu: true);

                // Capturing the device to the menu's subtree sends that device's further input to
                // the menu and its children. A null menu means none was created, so there is
                // nothing to capture.
                if (toolMenu != null)
                    e.Device.Capture(toolMenu, CaptureMode.SubTree);
            }
		}

		private void OnSelectionPreviewGrabbedEvent(object sender, SelectionGrabbedEventArgs args)
		{
			// Only grabs raised by a SelectAdorner are handled; other sources return at once.
			SelectAdorner selAdorner = args.OriginalSource as SelectAdorner;
			if (selAdorner == null)
				return;

			// The new owner's tool menu switches to the select preset; a device without a tool
			// menu is left unchanged.
			ToolMenu.ToolMenu selectToolMenu = uxToolMenuCanvas.GetToolMenu(args.NewOwner.Device);
			if (selectToolMenu != null)
			{
				selectToolMenu.VM.ChangePreset("CurrentSelectPreset");
			}
		}

		private async void OnSingleTap(object sender, SingleTapRoutedEventArgs e)
		{
			if (!this._pageManager.OverviewModeEnabled)
			{
				if (!Session.IsReadOnly)
				{
					Control sourceControl = e.Source as Control;

					// The element that has captured the device decides the case: while a
					// SelectAdorner holds capture, the tap is left to the selection and no paste
					// menu is tried.
					IInputElement selectedElement = e.Device.GetCaptured();
					// Handle the double tap (for SelectTool)

					if (InputFramework.MultiUserControls.Utilities.TabletSupport.DoubleClickSupport.FirePointerDevices.HasPointerDevice(e.Device.TabletDevice))
					{
						// Taps from devices registered in DoubleClickSupport's FirePointerDevices
						// end here, before any paste handling.
						return;
					}

					if (selectedElement == null || selectedElement.GetType() != typeof(InputFramework.MultiUserControls.Ink.Tools.Select.SelectAdorner))
					{
                        // The paste menu is the only single-tap action here; its result just ends
                        // the handler.
                        if (await this.ShowPasteMenu(e))
							return;
                    }
				}
			}
		}		

		private void OnGestureRecognized(object sender, GestureRecognizedRoutedEventArgs e)
		{
			if (!this._pageManager.OverviewModeEnabled)
			{
				if (!Session.IsReadOnly)
				{
					// Same menu as for a long-down, but at the gesture point and without capturing
					// the device.
					this.uxToolMenuCanvas.CreateToolMenu(e.PointScreen, e.Device, true);
				}
			}
		}

		/// <summary>
		/// Triggered when a page on/off animation ended
		/// </summary>
		private void OnPageMakerTransformAnimationCompleted(object sender, System.EventArgs args)
		{
			// After a page animation, navigation and tool-palette placement recheck CanExecute,
			// because the current page may have changed. History regions are recomputed and their
			// visualizations unlocked.
			Navigate.RaiseCanExecuteChanged();
			PlaceToolPalette.RaiseCanExecuteChanged();

			if (this.HistoryManager.HistoryRegionManager != null)
			{
				this.HistoryManager.HistoryRegionManager.UpdateRegions(false);
				this.HistoryManager.HistoryRegionManager.UnlockAllHistoryVisualizations();
			}
		}

		#endregion WPF Touch Preprocessing

		#region Paste
		/// <summary>
		/// Returns true only when a menu was added. It requires: not in overview, a writable
		/// session, pastable clipboard data as last polled by OnClipboardCheckerTick, and a tap
		/// inside an InkCanvas.
		/// </summary>
		private async Task<bool> ShowPasteMenu(SingleTapRoutedEventArgs e)
		{
			try
			{
				if (!_pageManager.OverviewModeEnabled && !Session.IsReadOnly && _clipboardDataAvailable)
				{
					if (VisualHelper.GetFirstParentOfType((DependencyObject)e.Source, typeof(InputFramework.MultiUserControls.Controls.InkCanvas)) != null)
					{
						// The screen point is converted into canvas coordinates, so the menu's
						// origin lands exactly under the tap.
						Point position = uxInkCanvas.AccuratePointFromScreen(e.PointScreen);

						// Scale is applied before translate, so the position itself is not scaled.
						// For example, UIScaleFactor 1.5 at (200,100) enlarges the menu 1.5 times
						// and then places its origin at (200,100).
						PasteMenu menu = new PasteMenu(PasteCommand, ClearClipboardCommand)
						{
							Visibility = Visibility.Collapsed,
							RenderTransform = new TransformGroup
							{
								Children = new TransformCollection { new ScaleTransform(Qualadex.Properties.Settings.Default.UIScaleFactor, Qualadex.Properties.Settings.Default.UIScaleFactor), new TranslateTransform(position.X, position.Y) }
							},
							DataContext = this
						};

						// The menu lives on uxMenuCanvas until RemovePasteMenu runs, on a direct
						// ink-canvas touch or when the clipboard stops holding pastable data.
						uxMenuCanvas.Children.Add(menu);

						return true;
                    }
                }
            }
            catch (Exception ex)
			{
				// Any failure while building the menu is shown to the user, and the method falls
				// through to return false.
				await this.ShowExceptionAsync(CommonTx.Paste_Error_Message_Cannot_paste_selected_file, CommonTx.Paste_Error_Title_Paste_failed, ex);
			}

			return false;
		}
		#endregion Paste
		#endregion Handle elements from Touch and Pressure composition

		#region Event Handlers for other events of Ink Canvas and PageMaker
		private void OnPageTransformAnimationStarted(object sender, System.EventArgs e)
		{
			if (_historyManager.IsActivated && this.HistoryManager.HistoryRegionManager != null)
			{
				// Regions are hidden only when history is activated. The undo command then
				// rechecks CanExecute, since it may depend on the visible regions.
				this.HistoryManager.HistoryRegionManager.HideAll();
				MainWindow.AppMenuUndo.RaiseCanExecuteChanged();
			}
		}

		private void OnPageTransformAnimationCompleted(object sender, System.EventArgs e)
		{
			// Regions reappear only outside overview and not during page-manager initialization.
			// The flag is cleared right after, so only the first completed animation after
			// initialization skips the refresh.
			if (_historyManager.IsActivated &&
				 this.HistoryManager.HistoryRegionManager != null &&
				 !_pageManager.OverviewModeEnabled &&
				 !_pageManagerInitializing)
			{
				this.HistoryManager.HistoryRegionManager.UpdateRegions(false);
				this.HistoryManager.HistoryRegionManager.ShowAll(onlyVisibleOnes: true);
			}
			
			_pageManagerInitializing = false;

			if (!_pageManager.OverviewModeEnabled)
			{
				// The page quick-access bar is shown after every animation that ends outside
				// overview mode, whether or not history is active.
				this.SetPageQuickAccessVisibility(true);
			}
		}

		/// <summary>
		/// Ink input is disabled in overview and for read-only sessions. This happens before the
		/// history work, so it takes effect even if that work throws.
		/// </summary>
		private async void OnPageOverviewChanged(object sender, System.EventArgs e)
		{
			// disable ink input canvas while in overview mode
			this.InkInputManager.IsEnabled = !PageManager.OverviewModeEnabled && !Session.IsReadOnly;

			try
			{
				if (this.HistoryManager.HistoryRegionManager != null)
				{
					if (_pageManager.OverviewModeEnabled)
					{
						// Entering overview hides all regions and the open-tool-menu button.
						this.HistoryManager.HistoryRegionManager.HideAll();
                        this.uxToolMenuCanvas.ShowOpenToolMenuButton = false;
					}
					else
					{
						this.HistoryManager.HistoryRegionManager.UpdateRegions(false);
						this.HistoryManager.HistoryRegionManager.ShowAll(onlyVisibleOnes: true);
                        // Leaving overview rebuilds the regions, and the button returns only if
                        // MayShowOpenToolMenuButton allows it.
                        this.uxToolMenuCanvas.ShowOpenToolMenuButton = this.MayShowOpenToolMenuButton;
                    }

					// Command refresh sits inside the region-manager check, so it is skipped when
					// there is no HistoryRegionManager.
					MainWindow.Navigate.RaiseCanExecuteChanged();
					MainWindow.PlaceToolPalette.RaiseCanExecuteChanged();
				}
			}
			catch (Exception ex)
			{
				await UserNotifications.ShowExceptionAsync(Tx.MainWindow_Error_Message_Rebuilding_the_regional_undo_state_failed, CommonTx.Error_Title_Application_error, ex);
			}
		}

		/// <summary>
		/// Enables or disables the navigate commands when pages are added/removed
		/// to disable navigation when there is no other page left/right
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event argument</param>
		private void OnPagesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Navigation availability depends on whether a page exists to either side, so any add
			// or remove rechecks it.
			MainWindow.Navigate.RaiseCanExecuteChanged();
		}		
		#endregion Event Handlers for other events of Ink Canvas and PageMaker

		#region Paste
		/// <summary>
		/// Clipboard polling tick: it keeps _clipboardDataAvailable current and closes an open
		/// paste menu as soon as nothing pastable remains. Clipboard access errors are only traced,
		/// which keeps the previous flag value.
		/// </summary>
		private void OnClipboardCheckerTick(object sender, EventArgs e)
		{
			try
			{
				if (Qualadex.Utilities.Importer.Paste.PasteFactory.Instance.CanPaste(Clipboard.GetDataObject()))
				{
					_clipboardDataAvailable = true;
				}
				else
				{
					_clipboardDataAvailable = false;
					RemovePasteMenu();
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("MainWindow.OnClipboardCheckerTick(): caught exception: " + ex);
			}
		}
		private void OnInkCanvasTouchDown(object sender, TouchEventArgs e)
		{
			// Only touches whose source is the canvas itself, not one of its children, close the
			// paste menu and capture the touch to the canvas.
			if (e.Source == this.uxInkCanvas)
			{
				this.RemovePasteMenu();

				e.TouchDevice.Capture(this.uxInkCanvas);
			}
		}		

		private void OnMainWindowPreviewTouchUp(object sender, TouchEventArgs e)
		{			
			if (e.TouchDevice is WPFTouchPointDevice)
			{
				// A touch-up from any WPFTouchPointDevice counts as a possible model change and
				// marks the autosave model dirty.
				_autosaveModelDirty = true;
			}
		}

		private void OnMainWindowSizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.CenterCurrentPage();
		}

		/// <summary>
		/// Centering is deferred to ApplicationIdle, so the new layout sizes exist first. It is
		/// skipped while PageManager or ViewModel are not yet set.
		/// </summary>
		private void CenterCurrentPage()
		{
			if (PageManager != null) // Page Maker is initialized with final window size when our window is rendered
			{
				if (this.ViewModel != null) //we shall not be switching view when the viewmodel is not initialized
				{
					//Use dispatcher to wait for UIElements to calculate their new size fiorst
					Application.Current.Dispatcher.BeginInvoke(() =>
					{
						PageManager.CenterCurrentPage();
					}, DispatcherPriority.ApplicationIdle);
				}
			}
		}

		private async void OnMainWindowMaximizedChanged(object sender, EventArgs e)
		{
			try
			{
				if (this.ViewModel != null)
				{
					// The page manager is rebuilt for the new window size: Dispose, then Init,
					// then centre, in that order. Any error is shown to the user.
					PageManager.Dispose();
					PageManager.Init();
					PageManager.CenterCurrentPage();
				}
			}
			catch (Exception ex)
			{
				await UserNotifications.ShowExceptionAsync(Tx.MainWindow_Error_Message_Resizing_the_window_caused_an_error, CommonTx.Error_Title_Application_error, ex);
			}
		}

		private void OnMainWindowPreviewMouseMove(object sender, MouseEventArgs e)
		{
			// Mouse and stylus moves both notify the cursor manager through the same call.
			_mouseCursorManager.OnMouseMove();
		}

		private void OnMainWindowPreviewStylusMove(object sender, StylusEventArgs e)
		{
			_mouseCursorManager.OnMouseMove();
		}

		/// <summary>
		/// This code handles clean up operation on window close (when user presses the x-button of the windows, not on programmatical close from ourselves)
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Cancel parameter of the event.</param>
		private async void OnMainWindowClosing(object sender, CancelEventArgs e)
		{
			//always cancel window closing, it's either user cancel or we release resources and close it ourselves
			e.Cancel = true;

			// The close prompt is skipped when _forceClose is set or no session exists. Otherwise
			// CheckToContinueBeforeClosingSession with the Close command decides whether closing
			// continues.
			if (!_forceClose &&
				Session != null && !(await this.CheckToContinueBeforeClosingSession(AppMenuContentBase.AppMenuCommands.Close)))
			{
				//user aborted. cancel!
				e.Cancel = true;
			}
			else
			{
				//user accepted closing if he had unsaved modifications, go ahead
				e.Cancel = false;
			}

			if (!e.Cancel)
			{
				// On an accepted close, telemetry is sent in turn (auth status, input devices,
				// interaction mode, remote queue statistics, run time), then Dispose runs before
				// the application shuts down.
				TelemetryHelper.Instance.TrackAuthStatus(UserAuthentication.Instance.LoginApi.ToString(),
					_authAdapter.IsPreInstallMode, UserAuthentication.Instance.IsLicenseValid, _authAdapter.IsDeviceDemo,
					UserAuthentication.Instance.IsGuest, UserAuthentication.Instance.Status.ToString());

				if (this.InkInputManager != null)
				{
					// For example, handlers for two pens and one touchscreen report (true, 2).
					var isUsingTouchDevice = InkInputManager.DeviceHandlers.Any<InputHandlerBase>(dev => dev.Device.DeviceType == InputFramework.DeviceDriver.DeviceType.MultiTouch);
					var numStylusDevices = InkInputManager.DeviceHandlers.Count<InputHandlerBase>(dev => dev.Device.DeviceType == InputFramework.DeviceDriver.DeviceType.Stylus);
					TelemetryHelper.Instance.TrackInputDeviceUsageMetrics(isUsingTouchDevice, numStylusDevices);
				}

				if (OptionsViewModel != null)
				{
					// The touch-drawing flag is true only when InteractionMode is SingleUser.
					TrackInteractionModeState(InteractionMode == InteractionModes.SingleUser, OptionsViewModel.InteractionMode);
				}

				TelemetryHelper.Instance.TrackRemoteQueueStatistics(RemoteQueueStatistics.Instance.TotalMessagesSent,
					RemoteQueueStatistics.Instance.TotalAverageLatency,
					RemoteQueueStatistics.Instance.CurrentLatencyStandardDeviation);

				var closingTime = DateTime.Now;
				// Run time is the current local time minus the process start time.
				TelemetryHelper.Instance.TrackApplicationRunTime(closingTime - Process.GetCurrentProcess().StartTime);

				this.Dispose();
				Application.Current.Shutdown();
			}
		}

		private static void TrackInteractionModeState(bool touchdrawing, TouchInteractionModes mode)
		{
			// Each call sends two events: one named after the mode, plus either TouchDrawing or
			// PenAndTouch. For example, mode X with touchdrawing true sends "InteractionMode_X"
			// and "InteractionMode_TouchDrawing".
			TelemetryHelper.Instance.TrackEvent("InteractionMode_" + mode.ToString());

			if (touchdrawing)
			{
				TelemetryHelper.Instance.TrackEvent("InteractionMode_TouchDrawing");
			}
			else
			{
				TelemetryHelper.Instance.TrackEvent("InteractionMode_PenAndTouch");
			}
		}

		private void OnMainWindowKeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftAlt) ||
				Keyboard.IsKeyDown(Key.RightAlt))
			{
				if (e.SystemKey == Key.F4)
				{
					try
					{
						// Close raises Closing, so Alt+F4 passes through OnMainWindowClosing's
						// checks; the return keeps it out of the shortcut switch.
						this.Close();
					}
					catch (Exception ex)
					{
						Trace.WriteLine(@"Error while exiting: " + ex.Message);
					}
					return;
				}
            }

			try
			{
				// The switch matches the exact modifier set, so Ctrl+Shift+Z does not reach the
				// Ctrl case.
				switch (e.KeyboardDevice.Modifiers)
				{
					//DEBUG FUNCTIONS
					case ModifierKeys.Control | ModifierKeys.Alt:
						switch (e.Key)
						{
							case Key.Insert:
								//Entspricht urspünglich Select und Debug
								CommandHelper.ExecuteCommand(this.InkInputManager.CommandDataContext.ToolPropertyChangeCommand, parameter: new CommandParameterObject("SelectTool,Debug,true"));
								break;
							case Key.O:
                                // Read-only sessions skip stroke rewriting.
                                if (Session.IsReadOnly) break;

                                //thats really nasty, I just wanted to demonstrate some stupid behaviour
                                using (this.ShowProcessingFeedback())
                                {
									// All stroke edits are enclosed in one history batch for the
									// current user; finally ensures EndBatch runs even if
									// simplification throws.
									this.HistoryManager.BeginBatch(InputFramework.WPFDevices.UserContext.CurrentUser);
									try
									{
										foreach (var strokeModel in Session.SessionModel.WhiteboardModel.Strokes)
										{
											//a new interpretation for "aggregate"
											var transformation = strokeModel.Transformation;

											//first, we have to ensure that the points are in page space, so we transform it before applying it
											Matrix inverseTransform = transformation;
											inverseTransform.Invert();

											// Points are mapped into page space with the stroke's
											// Transformation, simplified with the configured
											// tolerances, then mapped back with the inverse. The
											// stored points therefore stay in the stroke's own
											// space and the Transformation still applies. A
											// non-invertible matrix makes Invert throw, which ends
											// in the outer trace.
											strokeModel.Points = new ObservableCollection<SerializableStylusPoint>(
												InputFramework.MultiUserControls.Ink.StrokeSimplifcation
												  .Simplify(strokeModel.Points.Select(p => InputFramework.MultiUserControls.Utilities.MatrixHelper.Transform(strokeModel.Transformation, p.ToStylusPoint())).ToList(), Settings.Default.StrokeSimplifcation_SegmentTolerance, Settings.Default.StrokeSimplifcation_RadialTolerance)
												  .Select(sp => new SerializableStylusPoint(InputFramework.MultiUserControls.Utilities.MatrixHelper.Transform(inverseTransform, sp))));
										}
									}
									finally
									{
										this.HistoryManager.EndBatch(InputFramework.WPFDevices.UserContext.CurrentUser);
									}
								}
								break;
							case Key.F12:
								if (!this.uxQuadTreeDebugView.IsVisible)
								{
									// The quadtree view gets its Source only while visible and is
									// cleared when hidden.
									this.uxQuadTreeDebugView.Source = this.uxInkCanvas.Strokes.QuadTree;
									this.uxQuadTreeDebugView.Visibility = Visibility.Visible;
								}
								else
								{
									this.uxQuadTreeDebugView.Source = null;
									this.uxQuadTreeDebugView.Visibility = Visibility.Collapsed;
								}

								break;
							case Key.F11:
								try
								{
									// Errors from toggling the stroke debug view are ignored.
									if (this.uxStrokeDebugView.IsVisible)
										this.uxStrokeDebugView.Visibility = Visibility.Collapsed;
									else
										this.uxStrokeDebugView.Visibility = Visibility.Visible;
                                }
                                catch (Exception)
								{
								}

								break;
						}

						break;
					//SAVE FILES
					case ModifierKeys.Control | ModifierKeys.Shift:
						//save again under new name to make some project copies interminal processing steps
						if (e.Key == Key.S)
						{
							// Ctrl+Shift+S starts a save under a new name without awaiting it.
							StartSaveSession().Forget();
						}
						break;
					case ModifierKeys.Control:
						//save
						switch (e.Key)
						{
							case Key.S:
								// Ctrl+S saves the current session in place.
								this.StartQuickSave();
								break;
							case Key.Z:
								// Ctrl+Z and Ctrl+Y run the same UnDo command, and the parameter
								// string picks the direction. Nothing happens while
								// KeyboardTestViewModel is null.
								if (this.uxToolMenuCanvas.KeyboardTestViewModel != null)
                                    CommandHelper.ExecuteCommand(this.uxToolMenuCanvas.KeyboardTestViewModel.UnDo, parameter: new CommandParameterObject("Undo"));
                                break;
							case Key.Y:
								if (this.uxToolMenuCanvas.KeyboardTestViewModel != null)
                                    CommandHelper.ExecuteCommand(this.uxToolMenuCanvas.KeyboardTestViewModel.UnDo, parameter: new CommandParameterObject("Redo"));
								break;
							case Key.I:
								try
								{
									if (this.PerformanceMeasuresView.IsVisible)
									{
										this.PerformanceMeasuresView.Hide();
									}
									else
									{
										this.PerformanceMeasuresView.Show();
									}
								}
								catch (Exception)
								{

								}
								break;
						}

						break;
				}
			}
			catch (Exception ex)
			{
				// Any other shortcut failure is traced with the sender and event arguments.
				Trace.WriteLine("MainWindow.OnMainWindowKeyDown(" + (sender != null ? sender.ToString() : null) + ", " + e + ") caused following exception: " + ex);
            }
        }

		#endregion OnKeyDown
	}

}
