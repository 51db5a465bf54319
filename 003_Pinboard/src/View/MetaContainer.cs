/*
 * Base control for wall containers. It adds itself to the shared MindMapManager's
 * ObservedContainers once loaded. It holds MetaViewer, Position, Center and ScaleFactor as
 * dependency properties, and computes its centre and corners in another element's coordinates.
 * ScaleFactor values rejected by IsScaleFactorValid never get stored, and accepted changes raise
 * ScaleFactorChanged. IsBeingManipulated is a plain field reported through INotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.MindMap;

namespace Pinboard.View
{
	/// <summary>
	/// Generic container that is meant to contain viewers related to the structure of rectangleContainers,
	/// such as a background or landmark container. Holds some generically useful dependency
	/// properties such as Position, and provides some generic methods such as the retrieval
	/// of the corners coordinates.
	/// </summary>
	public class MetaContainer : UserControl, INotifyPropertyChanged
	{
		public event EventHandler ScaleFactorChanged;

		public MetaContainer()
		{
			// Registration waits for Loaded, so a container that never enters a visual tree is not
			// observed.
			Loaded += (_, __) => Singleton<MindMapManager>.Instance.ObservedContainers.Add(this);
		}

		public static readonly DependencyProperty MetaViewerProperty = DependencyProperty.Register("MetaViewer",
			typeof(MetaViewer), typeof(MetaContainer), new UIPropertyMetadata(null));

		public MetaViewer MetaViewer
		{
			get => (MetaViewer)GetValue(MetaViewerProperty);
			set => SetValue(MetaViewerProperty, value);
		}


		public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position",
			typeof(Point), typeof(MetaContainer),
			new UIPropertyMetadata(new Point(0d, 0d)));

		public Point Position
		{
			get => (Point)GetValue(PositionProperty);
			set => SetValue(PositionProperty, value);
		}

		public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center",
			typeof(Point), typeof(MetaContainer), new UIPropertyMetadata(default(Point)));

		public Point Center
		{
			get => (Point)GetValue(CenterProperty);
			set => SetValue(CenterProperty, value);
		}

		public static readonly DependencyProperty ScaleFactorProperty = DependencyProperty.Register(
			"ScaleFactor", typeof(double), typeof(MetaContainer),
			new UIPropertyMetadata(1d,
				OnScaleFactorChanged), IsScaleFactorValid);

		public double ScaleFactor
		{
			get => (double)GetValue(ScaleFactorProperty);
			set => SetValue(ScaleFactorProperty, value);
		}

		//This defines whether this container is currently manipulated by another container
		//Needed for thumbnail update method
		private bool _isBeingManipulated;

		public bool IsBeingManipulated
		{
			get => _isBeingManipulated;
			set
			{
				// Notifies on every assignment, even when the value is the same.
				_isBeingManipulated = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// When this returns false, WPF's SetValue throws an ArgumentException and the previous
		/// ScaleFactor stays.
		/// </summary>
		private static bool IsScaleFactorValid(object value)
		{
			return DoubleUtil.IsValidNumberAndNotZero((double)value);
		}

		private static void OnScaleFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var sender = (MetaContainer)d;
			sender.ScaleFactorChanged?.Invoke(sender, EventArgs.Empty);
		}

		public virtual Point TranslateCenter(UIElement relativeTo)
		{
			// Uses the rendered size rather than the Center property. Before layout both sizes are
			// 0, so the result is the container's top-left point.
			return TransformToVisual(relativeTo).Transform(new Point(ActualWidth / 2, ActualHeight / 2));
		}

		public virtual List<Point> GetCornerCoordinates(UIElement relativeTo)
		{
			double l = ActualWidth;
			double h = ActualHeight;

			// Corners go clockwise from the top-left: top-left, top-right, bottom-right,
			// bottom-left.
			return new List<Point>
			{
				TranslatePoint(new Point(0, 0), relativeTo),
				TranslatePoint(new Point(l, 0), relativeTo),
				TranslatePoint(new Point(l, h), relativeTo),
				TranslatePoint(new Point(0, h), relativeTo),
			};
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
