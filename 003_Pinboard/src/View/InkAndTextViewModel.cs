/*
 * View model for a note that holds ink or text. Item is whichever of InkItem and TextItem is set,
 * with ink preferred. While a text item is in edit mode, Text and FontSize are buffered in private
 * fields and are written to the item only when its EditMode turns false, in
 * OnTextItemPropertyChanged. On the same transition, ink items are fitted to their strokes in
 * UpdateInkItem. ExitEditMode ends editing: it removes a text item left empty, or swaps a
 * converted ink item for its text item. The font size commands step through the fixed FontSizes
 * ladder.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using InputFramework.MultiUserControls.Controls.CustomFonts;
using InputFramework.MultiUserControls.Converter;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using Pinboard.Undo;
using Prism.Mvvm;

namespace Pinboard.View
{
	public class InkAndTextViewModel : BindableBase
	{
		/// <summary>
		/// RemoveItem sets this, and so does the removal of an empty text item. The next
		/// ExitEditMode call only clears it. While it is set, leaving ink edit mode does not end
		/// the history batch.
		/// </summary>
		private bool _toBeDeleted;

		private InkItem _inkItem;
		/// <summary>
		/// Set by StartEnteringText to the ink item that a new text item replaces. ExitEditMode
		/// removes it from the active view model and adds the text item once editing ends.
		/// </summary>
		private InkItem _toReplaceWithTextItemAfterEditDone;

		/// <summary>
		/// Edit buffers for text and font size. The TextItem setter reloads both from each newly
		/// assigned item.
		/// </summary>
		private string _text;
		private double _fontSize;

		private TextItem _textItem;


		public static double EditScaleFactor { get; set; } = 1.2;

		public static double NoteStandardScale = 0.8;

		public static readonly Thickness StandardMargin = new Thickness(4, 4, 4, 4);
		public static readonly Thickness InkEditEnlargingMargin = new Thickness(50, 50, 60, 50);
		public static Thickness FitStrokesIntoShapeMargin = new Thickness(50, 20, 50, 20);
		public static readonly Thickness TextEditEnlargingMargin = new Thickness(10, 15, 10, 10);

		/// <summary>
		/// Must stay in ascending order, because the font size commands and both GetFontSizeIndex
		/// helpers step between neighbouring entries.
		/// </summary>
		public static readonly double[] FontSizes = new[] { 12d, 16d, 24d, 36d, 60d, 90d, 120d };
		private static readonly double InitialTextSize = FontSizes[1];
		public InkAndTextViewModel()
		{
			ExitEditMode = new DelegateCommand(p =>
			{
				// A pending deletion takes this one exit call in place of finishing edit mode.
				if (_toBeDeleted)
				{
					_toBeDeleted = false;
					return;
				}

				if (Item.EditMode == false)
					return;

				// An empty text is not kept. The handler is detached around EditMode = false, so
				// OnTextItemPropertyChanged neither writes back the text nor ends a batch. The
				// item is then removed and the batch is ended here instead.
				if (IsTextItem && Text == "")
				{
					_toBeDeleted = true;
					TextItem.PropertyChanged -= OnTextItemPropertyChanged;
					Item.EditMode = false;
					TextItem.PropertyChanged += OnTextItemPropertyChanged;
					ViewModelManager.Instance.ActiveViewModel.RemoveItem(TextItem, false);
					HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
				}
				else
				{
					Item.EditMode = false;
					// This is a text item made from ink. EditMode = false has already been
					// handled, so the handlers are detached before the text item is added and the
					// ink item removed.
					if (_toReplaceWithTextItemAfterEditDone != null)
					{
						var inkItem = _toReplaceWithTextItemAfterEditDone;
						_toReplaceWithTextItemAfterEditDone = null;

						if (_textItem != null)
							_textItem.PropertyChanged -= OnTextItemPropertyChanged;
						if (_inkItem != null)
							_inkItem.PropertyChanged -= OnInkItemPropertyChanged;

						ViewModelManager.Instance.ActiveViewModel.AddItem(TextItem);
						ViewModelManager.Instance.ActiveViewModel.RemoveItem(inkItem, false);
					}
				}
			}, p => true);

			RemoveItem = new DelegateCommand(_ => _toBeDeleted = true, _ => true);

			IncreaseFontSize = new DelegateCommand(_ =>
			{
				// Example: at 20 the same-or-smaller index is 1 (16), so the size becomes 24.
				// Below 12 it jumps to 12. Because the FontSize setter throws outside edit mode,
				// this command needs a text item in edit mode.
				var index = GetFontSizeIndex_SameOrSmaller(FontSize);
				if (FontSize < FontSizes.Last())
				{
					FontSize = FontSize >= FontSizes.First() ? FontSizes[index + 1] : FontSizes.First();
				}
			}, _ => FontSize < FontSizes.Last());

			DecreaseFontSize = new DelegateCommand(_ =>
			{
				// Example: at 20 the same-or-larger index is 2 (24), so the size becomes 16. Above
				// 120 it drops to 120.
				var index = GetFontSizeIndex_SameOrLarger(FontSize);
				if (FontSize > FontSizes.First())
				{
					FontSize = FontSize <= FontSizes.Last() ? FontSizes[index - 1] : FontSizes.Last();
				}
			}, _ => FontSize > FontSizes.First());

			StartEnteringText = new DelegateCommand(p =>
			{
				// The stroke height picks the nearest ladder entry. Example: for a height of 30
				// the neighbours are 24 and 36, and 30 − 24 = 6 is not less than 36 − 30 = 6, so a
				// tie goes to the larger size, 36.
				var inkItemHeight = InkItem.StrokeCollection.GetBounds().Height;
				// find reference height for font size calculation 
				var smallestReferenceHeight = FontSizes[GetFontSizeIndex_SameOrSmaller(inkItemHeight)];
				var biggestReferenceHeight = FontSizes[GetFontSizeIndex_SameOrLarger(inkItemHeight)];

				// pick closest reference height
				var fontSizeReferenceHeight = inkItemHeight - smallestReferenceHeight < biggestReferenceHeight - inkItemHeight
					? smallestReferenceHeight
					: biggestReferenceHeight;
				var textItem = new TextItem(p.Parameter, SketchFont.Name, fontSizeReferenceHeight)
				{
					Position = InkItem.Position,
					// take color id from strokes
					ColorID = InkItem.ColorID
				};

				// The TextItem setter loads the buffers from the new item before EditMode = true.
				// Entering edit mode then copies its values into Text and FontSize again through
				// OnTextItemPropertyChanged.
				TextItem = textItem;
				_toReplaceWithTextItemAfterEditDone = InkItem;
				InkItem = null;
				TextItem.EditMode = true;
			}, _ => IsInkItem);
		}


		/// <summary>
		/// When both items are set, the ink item wins.
		/// </summary>
		public ContentItem Item => (ContentItem)InkItem ?? TextItem;

		public InkItem InkItem
		{
			get => _inkItem;
			set
			{
				// The handler moves from the old item to the new one. Detaching before SetProperty
				// also avoids a double subscription when the same item is assigned again.
				// Dependent properties are raised only if the reference changed.
				if (_inkItem != null)
					_inkItem.PropertyChanged -= OnInkItemPropertyChanged;
				if (SetProperty(ref _inkItem, value))
				{
					RaisePropertyChanged(nameof(Item));
					RaisePropertyChanged(nameof(IsTextItem));
					RaisePropertyChanged(nameof(IsInkItem));
					RaisePropertyChanged(nameof(CanChangeShape));
				}
				if (_inkItem != null)
					_inkItem.PropertyChanged += OnInkItemPropertyChanged;
			}
		}

		public TextItem TextItem
		{
			get => _textItem;
			set
			{
				if (_textItem != null)
					_textItem.PropertyChanged -= OnTextItemPropertyChanged;
				if (SetProperty(ref _textItem, value))
				{
					RaisePropertyChanged(nameof(Item));
					RaisePropertyChanged(nameof(IsTextItem));
					RaisePropertyChanged(nameof(IsInkItem));
					RaisePropertyChanged(nameof(FontFamily));
					RaisePropertyChanged(nameof(FontSize));
					RaisePropertyChanged(nameof(CanChangeShape));
				}
				// when changing TextItem, we have to reset Text and FontSize bindings
				if (_textItem != null)
				{
					_textItem.PropertyChanged += OnTextItemPropertyChanged;
					_text = _textItem.Text;
					_fontSize = _textItem.FontSize;
				}
			}
		}

		public bool IsTextItem => TextItem != null;
		public bool IsInkItem => InkItem != null;

		public DelegateCommand ExitEditMode { get; }
		public DelegateCommand RemoveItem { get; }
		public DelegateCommand IncreaseFontSize { get; }
		public DelegateCommand DecreaseFontSize { get; }

		public DelegateCommand StartEnteringText { get; }


		public bool CanChangeColor => Item != null;
		/// <summary>
		/// True only for plain ink notes: not images, mind map items or landmark items.
		/// </summary>
		public bool CanChangeShape => IsInkItem && !InkItem.IsImage &&
		                              !SemanticTypes.IsMindmapItem(Item) && !SemanticTypes.IsLandmarkItem(Item);

		public ObservableStrokeCollection StrokeCollection => InkItem?.StrokeCollection;
		public FontFamily FontFamily => TextItem?.ViewFontFamily;

		public Thickness Padding => TextItem.Padding;

		public double MaxWidth => 1024;

		public string Text
		{
			// In edit mode the getter reads the buffer, otherwise the item's own text. Writes
			// outside edit mode are silently ignored, whereas FontSize throws.
			get => TextItem?.EditMode == true ? _text : TextItem?.Text;
			set
			{
				if (TextItem?.EditMode == true)
				{
					_text = value;
					RaisePropertyChanged(nameof(Text));
				}
			}
		}

		public double FontSize
		{
			// Gives 0 when there is no text item.
			get => TextItem?.EditMode == true ? _fontSize : TextItem?.FontSize ?? 0;
			set
			{
				if (TextItem?.EditMode == true)
				{
					_fontSize = value;
					RaisePropertyChanged(nameof(FontSize));
					// Both commands' CanExecute depend on FontSize, so they are re-queried after
					// each change.
					IncreaseFontSize.RaiseCanExecuteChanged();
					DecreaseFontSize.RaiseCanExecuteChanged();
				}
				else
					throw new InvalidOperationException("Cannot set FontSize property if item is not in EditMode");
			}
		}

		public bool HasBackgroundImage => !string.IsNullOrEmpty(InkItem?.ImageSource);

		#region ShapeDetection

		/// <summary>
		/// A blank path clears the shape flag and the image source and stops there. Otherwise the
		/// SVG's size is scaled by the factor returned for the stroke bounds plus
		/// FitStrokesIntoShapeMargin. The item is resized to that scaled shape, and the strokes are
		/// moved to the item's centre.
		/// </summary>
		public void SetShape(string path)
		{
			if (IsInkItem == false)
				return;

			bool isShape = false == string.IsNullOrWhiteSpace(path);
			// observable properties
			InkItem.IsShape = isShape;
			InkItem.ImageSource = path;
			if (false == isShape)
				return;

			// align strokes
			var drawingImage = VectorAndBitmapImageSourceConverter.SvgToDrawingImage(path);
			// scale shape to bounding box of stroke + margin
			var shapeSizePixel = new Size(drawingImage.Width, drawingImage.Height);

			//Width and Height are the size AFTER transformations applied to stroke
			// take original bounds and manually apply transformation because of it
			// weired behaviour when detecting in editmode
			var strokesBounds = InkItem.StrokeCollection.GetBounds();
			strokesBounds.Transform(InkItem.StrokesTransformation);

			// Falls back to the item's current size when the stroke bounds have a negative size,
			// as an empty WPF Rect does.
			var shirinkedShapeBounds = new Rect(new Size(Item.Width, Item.Height));
			if (strokesBounds.Width >= 0 && strokesBounds.Height >= 0)
			{
				shirinkedShapeBounds = new Rect(strokesBounds.Size);
				shirinkedShapeBounds = shirinkedShapeBounds.Enlarge(FitStrokesIntoShapeMargin);
			}

			var strokesBoundsSize = shirinkedShapeBounds.Size;
			
			var scale = new Rect(shapeSizePixel).GetUniformScaleToContainFactor(strokesBoundsSize);

			shapeSizePixel.Width *= scale;
			shapeSizePixel.Height *= scale;

			// resize item to fit shape to strokes
			var changeItemSizeVector = new Vector(
				shapeSizePixel.Width - Item.Width, shapeSizePixel.Height - Item.Height);
			Item.Width += changeItemSizeVector.X;
			Item.Height += changeItemSizeVector.Y;
			//------------------------------
			//DragItem to center
			//---------------------
			var idealItemSize = new Size(Item.Width, Item.Height);
			// This is the item centre minus the stroke centre. Example: an item of 200×80 and
			// strokes at (0,0) of size 100×40 give (50,20).
			var moveStrokesToItemCenterVector = new Vector(idealItemSize.Width / 2.0 - strokesBounds.Width / 2.0 - strokesBounds.X, idealItemSize.Height / 2.0 - strokesBounds.Height / 2.0 - strokesBounds.Y);
			//Leave some space for shadow
			if (InkItem.ImageSource.Contains("triangle"))
			{
				// Example: for item height 80 and stroke height 40, the strokes move a further 10
				// down.
				moveStrokesToItemCenterVector.Y += (idealItemSize.Height - strokesBounds.Height) / 4.0;
			}
			if (DoubleUtil.IsValidNumber(moveStrokesToItemCenterVector.X) == false &&
			    DoubleUtil.IsValidNumber(moveStrokesToItemCenterVector.Y) == false)
			{
				moveStrokesToItemCenterVector = default(Vector);
			}

			//The position of item is the middle of the shape so we don't have to compensate for stroke position
			Item.Position += new Vector(changeItemSizeVector.X / 2.0, changeItemSizeVector.Y / 2.0) -
			                 moveStrokesToItemCenterVector;

			// apply
			InkItem.StrokeCollection.Transform(MatrixHelper.CreateTranslation(moveStrokesToItemCenterVector), false);
		}
		#endregion ShapeDetection
		/// <summary>
		/// Changes the given stroke in place. It is moved to the origin and scaled by
		/// 1/(NoteStandardScale × EditScaleFactor) = 1/0.96. Example: a stroke 96 wide becomes 100
		/// wide. The item takes the enlarged bounds as its size, and StrokesTransformation offsets
		/// the strokes by the left and top margin.
		/// </summary>
		public static InkItem CreateInkItemFromStroke(Stroke stroke)
		{
			var topLeft = stroke.Bounds.TopLeft;
			// normalize stroke to 1/NoteStandardScale
			// scale to 1/NoteStandardScale + scale to item size
			var center = stroke.Bounds.GetCenter();
			Matrix firstScale = new Matrix();
			firstScale.Translate(-topLeft.X, -topLeft.Y);
			// normalize
			var scale = 1 / (NoteStandardScale * EditScaleFactor);
			firstScale.Scale(scale, scale);
			// now strokes size = item size
			stroke.Transform(firstScale, true);
			var enlargedBounds = stroke.GetBounds().Enlarge(StandardMargin);
			// position at center 
			center = center + new Vector((StandardMargin.Right - StandardMargin.Left) / 2.0,
				          (StandardMargin.Bottom - StandardMargin.Top) / 2.0);
			var inkItem = new InkItem(new ObservableStrokeCollection(new[] { stroke }), "")
			{
				Position = center,
				Width = enlargedBounds.Width,
				Height = enlargedBounds.Height,
				StrokesTransformation =
					new TranslateTransform(StandardMargin.Left, StandardMargin.Top).Value,
			};
			return inkItem;
		}

		/// <summary>
		/// Returns an empty 30×30 text item at the second ladder size, already in edit mode.
		/// </summary>
		public static TextItem CreateTextItemAndEdit(Point positionInDataSpace)
		{
			return new TextItem("")
			{
				Position = positionInDataSpace,
				FontFamily = SketchFont.Name,
				FontSize = InitialTextSize,
				Width = 30,
				Height = 30,
				ColorID = 9,
				EditMode = true
			};
		}

		/// <summary>
		/// Fits a finished ink note to its strokes. When the enlarged bounds start at 0, the
		/// position moves by half the size change times ScaleFactor. Example: width 100 → 120 at
		/// scale 1 shifts X by 10.
		/// </summary>
		private void UpdateInkItem()
		{
			// limit unnecessary updates: no need to align/update bounds if no strokes are given (note empty or contains image)
			if (StrokeCollection.Count == 0 || (IsInkItem && string.IsNullOrEmpty(InkItem.ImageSource) == false))
				return;

			var bounds = StrokeCollection.GetBounds();

			// align strokes
			if (DoubleUtil.IsApproximatelyTheSame(bounds.X, 0) == false &&
			    DoubleUtil.IsApproximatelyTheSame(bounds.Y, 0) == false)
			{
				StrokeCollection.Transform(MatrixHelper.CreateTranslation(-bounds.X, -bounds.Y), false);
			}

			// update sizes
			// attach new margin to bounds
			bounds = StrokeCollection.GetBounds();
			bounds.Transform(InkItem.StrokesTransformation);
			bounds = bounds.Enlarge(StandardMargin);

			var left = bounds.Left;
			var top = bounds.Top;

			var newPosition = new Point
			(
				InkItem.Position.X + (left + left + bounds.Width - InkItem.Width) / 2 * InkItem.ScaleFactor,
				InkItem.Position.Y + (top + top + bounds.Height - InkItem.Height) / 2 * InkItem.ScaleFactor
			);

			// translate strokes by original old upper left vertex => strokes are in margin
			InkItem.StrokesTransformation *= new TranslateTransform(-left, -top).Value;
			InkItem.Width = bounds.Width;
			InkItem.Height = bounds.Height;
			InkItem.Position = newPosition;
		}


		#region eventHandler 

		private void OnInkItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(InkItem.EditMode))
			{
				// handle finishes edit mode
				if (InkItem.EditMode == false)
				{
					// Position and size are captured before the fit, so RaiseEditFinished receives
					// the values from before editing ended.
					var oldPosition = InkItem.Position;
					var oldSize = InkItem.Bounds.Size;
					// fit to content
					UpdateInkItem();
					InkItem.RaiseEditFinished(oldPosition, oldSize);
					if (_toBeDeleted == false)
						HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
				}
				else
					RaisePropertyChanged(nameof(CanChangeColor));
			}
			else if (e.PropertyName == nameof(InkItem.StrokeCollection))
			{
				RaisePropertyChanged(nameof(StrokeCollection));
			}
		}

		/// <summary>
		/// On leaving edit mode, the buffered text and size are committed and UpdateSize runs. The
		/// position then moves by half the size change, so a height of 30 → 50 shifts Y by 10. On
		/// entering edit mode, the buffers are filled from the item; this is allowed because
		/// EditMode is already true.
		/// </summary>
		private void OnTextItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(TextItem.EditMode))
			{
				// handle stop edit mode
				if (TextItem.EditMode == false)
				{
					var oldPosition = TextItem.Position;
					var oldSize = TextItem.Bounds.Size;

					// fit updated text to item
					TextItem.Text = _text;
					TextItem.FontSize = _fontSize;
					// update size according to fontsize and position (fontsize grows in the bottom, so need to set height to bottom)
					TextItem.UpdateSize();
					TextItem.Position += new Vector((TextItem.Bounds.Size.Width - oldSize.Width) / 2.0,
						(TextItem.Bounds.Size.Height - oldSize.Height) / 2.0);

					TextItem.RaiseEditFinished(oldPosition, oldSize);
					HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
				}
				else
				{
					// handle changes of text and fontsize while editing 
					Text = TextItem.Text;
					FontSize = TextItem.FontSize;
				}
			}
			else if (e.PropertyName == nameof(TextItem.FontSize))
			{
				IncreaseFontSize.RaiseCanExecuteChanged();
				DecreaseFontSize.RaiseCanExecuteChanged();
			}
		}

		#endregion eventHandler

		/// <summary>
		/// Returns the largest index whose size is at most fontSize, or 0 below the first entry.
		/// Examples: 30 gives 2 (24), and 10 gives 0 (12).
		/// </summary>
		private static int GetFontSizeIndex_SameOrSmaller(double fontSize)
		{
			var index = 0;
			if (fontSize >= FontSizes.Last())
			{
				index = FontSizes.Length - 1;
			}
			else
			{
				for (; index < FontSizes.Length - 1 && fontSize >= FontSizes[index + 1]; index++) ;
			}
			return index;
		}

		/// <summary>
		/// Returns the smallest index whose size is at least fontSize, or the last index above the
		/// final entry. Examples: 30 gives 3 (36), and 130 gives 6 (120).
		/// </summary>
		private static int GetFontSizeIndex_SameOrLarger(double fontSize)
		{
			var last = FontSizes.Length - 1;
			var index = last;
			if (fontSize <= FontSizes.First())
			{
				index = 0;
			}
			else
			{
				for (; index > 0 && fontSize <= FontSizes[index - 1]; index--) ;
			}
			return index;
		}
	}
}
