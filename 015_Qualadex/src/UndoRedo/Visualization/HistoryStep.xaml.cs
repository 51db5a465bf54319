/*
 * Draws one batch operation from the undo history as an overlay. Each operation in the batch
 * becomes a thick outline path in uxStep. Operations that carry a begin and end transformation
 * also get short arrows in uxMotionLines that show where points were carried. Assigning Operation
 * rebuilds both layers from the current StepColor and StepThickness, so those must be set first to
 * take effect. An optional hide timer, armed through HideTimeInSeconds, hides the control once and
 * raises HideTimeCompleted so the owner can take it off screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using InputFramework;
using InputFramework.WPFDevices;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Input;

using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.AnyUndo;

using Petzold.Media2D;

using Qualadex.UndoRedo;
using Qualadex.UndoRedo.Operations;

namespace Qualadex.UndoRedo.Visualization
{
    public partial class HistoryStep : UserControl
    {
        #region Constructions and Properties
        /// <summary>
        /// Get/sets the user who owns this step
        /// </summary>
        public InteractingUser Owner
        {
            get
            {
                return (InteractingUser)GetValue(OwnerProperty);
            }
            set
            {
                SetValue(OwnerProperty, value);
            }
        }
        /// <summary>
        /// Defaults to null. HistoryStepVisualizer reads it back when the hide timer fires, to know
        /// which user's step to remove.
        /// </summary>
        public static readonly DependencyProperty OwnerProperty =
            DependencyProperty.Register("Owner", typeof(InteractingUser), typeof(HistoryStep), new UIPropertyMetadata(null));


        /// <summary>
        /// Get/sets the step that this control represents
        /// </summary>
        public BatchOperation Operation
        {
            get
            {
                return (BatchOperation)GetValue(OperationProperty);
            }
            set
            {
                SetValue(OperationProperty, value);
            }
        }
        /// <summary>
        /// The change callback redraws the whole step. WPF invokes it only when the value actually
        /// changes, so assigning the same batch again draws nothing new.
        /// </summary>
        public static readonly DependencyProperty OperationProperty =
            DependencyProperty.Register("Operation", typeof(BatchOperation), typeof(HistoryStep), new UIPropertyMetadata(OnOperationChanged));


        public Brush StepColor
        {
            get
            {
                return (Brush)GetValue(StepColorProperty);
            }
            set
            {
                SetValue(StepColorProperty, value);
            }
        }
        /// <summary>
        /// Read only while paths and arrows are being built, so a later change does not recolour
        /// what is already drawn.
        /// </summary>
        public static readonly DependencyProperty StepColorProperty =
            DependencyProperty.Register("StepColor", typeof(Brush), typeof(HistoryStep), new UIPropertyMetadata(Brushes.Red));


        public double StepThickness
        {
            get
            {
                return (double)GetValue(StepThicknessProperty);
            }
            set
            {
                SetValue(StepThicknessProperty, value);
            }
        }
        /// <summary>
        /// Feeds only the stroke-path width formula in OnOperationChanged. Element hulls and motion
        /// arrows ignore it.
        /// </summary>
        public static readonly DependencyProperty StepThicknessProperty =
            DependencyProperty.Register("StepThickness", typeof(double), typeof(HistoryStep), new UIPropertyMetadata((double)2));


        public double MinimumMotionLineLength
        {
            get
            {
                return (double)GetValue(MinimumMotionLineLengthProperty);
            }
            set
            {
                SetValue(MinimumMotionLineLengthProperty, value);
            }
        }
        /// <summary>
        /// GetMotionLine stretches short arrows to ten times this value and then draws a tenth of
        /// them. With the default 15, every drawn arrow is at least 15 units long.
        /// </summary>
        public static readonly DependencyProperty MinimumMotionLineLengthProperty =
            DependencyProperty.Register("MinimumMotionLineLength", typeof(double), typeof(HistoryStep), new UIPropertyMetadata((double)15));
        #endregion


        #region Auto-Hide
        public event EventHandler HideTimeCompleted;

        /// <summary>
        /// The default of 0 means no auto-hide. Any other value arms the timer for that many
        /// seconds.
        /// </summary>
        public static readonly DependencyProperty HideTimeInSecondsProperty =
            DependencyProperty.Register("HideTimeInSeconds", typeof(double), typeof(HistoryStep), new PropertyMetadata((double)0, new PropertyChangedCallback(OnHideTimeChanged)));
        public double HideTimeInSeconds
        {
            get
            {
                return (double)GetValue(HideTimeInSecondsProperty);
            }
            set
            {
                SetValue(HideTimeInSecondsProperty, value);
            }
        }
        protected DispatcherTimer _hideTimer;
        /// <summary>
        /// Each change stops the running countdown first, so a new value restarts the wait from
        /// zero instead of adding to it. Setting the value back to 0 only stops the timer.
        /// </summary>
        private static void OnHideTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HistoryStep control = (HistoryStep)d;

            if (control._hideTimer != null)
                control._hideTimer.Stop();

            if ((double)e.NewValue != 0)
            {
                control._hideTimer.Interval = TimeSpan.FromSeconds((double)e.NewValue);
                control._hideTimer.Start();
            }
        }
        #endregion


        public HistoryStep()
        {
            InitializeComponent();

            // The timer is created here so it already exists when a HideTimeInSeconds change
            // reaches OnHideTimeChanged.
            _hideTimer = new DispatcherTimer();
            _hideTimer.Tick += new EventHandler(OnHideTimerTick);
        }

        private void OnHideTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once per arming.
            _hideTimer.Stop();

            Visibility = System.Windows.Visibility.Hidden;
            if (HideTimeCompleted != null)
                HideTimeCompleted(this, new EventArgs());
        }

        /// <summary>
        /// Clears uxStep and adds one PointPath per operation, in the same order as
        /// Operation.Operations. UpdateMotionLines relies on that index match. An operation that is
        /// neither a stroke nor an element still gets a path with no points, so the indices of
        /// later operations stay aligned.
        /// </summary>
        private static void OnOperationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HistoryStep control = (HistoryStep)d;

            control.uxStep.Children.Clear();
            foreach (Operation operation in control.Operation.Operations)
            {
                IEnumerable<Point> points = new List<Point>();
                double thickness = 10;
                bool closed = true;

                if (operation is IStrokeOperation)
                {
                    points = ((IStrokeOperation)operation).Stroke.Points.Select(p => p.ToPoint());
                    // Example: StepThickness 2 with a stroke width of 10 gives 6 + 10·ln 10 ≈ 29,
                    // and a width of 1 gives 6. The log term grows slowly, so a width of 100 gives
                    // only about 52.
                    thickness = control.StepThickness * 3 + 10 * Math.Log(((IStrokeOperation)operation).Stroke.StrokeWidth);
                    closed = false;
                }
                else if(operation is IElementOperation)
                {
                    // Element hulls keep the defaults set above: a closed outline 10 units thick.
                    points = new List<Point>(((IElementOperation)operation).Element.TransformedHull);
                }

                // Prepare the path
                PointPath path = new PointPath();
                path.Points = points;
                path.Stroke = control.StepColor;
                path.StrokeThickness = thickness;
                path.StrokeStartLineCap = PenLineCap.Round;
                path.StrokeEndLineCap = PenLineCap.Round;
                path.IsClosed = closed;

                // Add in the path
                control.uxStep.Children.Add(path);
            }

            // This runs after the paths exist because the motion arrows read their anchor points
            // back from uxStep.
            control.UpdateMotionLines();
        }

        /// <summary>
        /// For each transformation operation, builds a relative matrix from its begin and end
        /// matrices. It then fetches that operation's path from uxStep by its index in Operations.
        /// IndexOf finds the first occurrence, so a repeated operation maps to its first path.
        /// Arrows are then placed at selected points of that path.
        /// </summary>
        protected void UpdateMotionLines()
        {
            uxMotionLines.Children.Clear();
            foreach (Operation operation in Operation.Operations)
            {
                if (operation is ITransformationOperation)
                {
                    // Calculate the relative transformation
                    Matrix beginTransformation = ((ITransformationOperation)operation).BeginTransformation;
                    Matrix endTransformation = ((ITransformationOperation)operation).EndTransformation;
                    Matrix relativeTransformation;
                    // Without an undo mark, the end matrix is inverted and combined with the begin
                    // matrix. With the mark, the roles of begin and end swap. IsInverse chooses
                    // Append over Prepend, which reverses the order of multiplication.
                    if (!operation.UndoMark)
                    {
                        // Matrix is a struct, so Invert works on a local copy and leaves the
                        // operation's stored matrices unchanged.
                        relativeTransformation = endTransformation;
                        relativeTransformation.Invert();
                        if (!operation.IsInverse)
                            relativeTransformation.Prepend(beginTransformation);
                        else
                            relativeTransformation.Append(beginTransformation);
                    }
                    else
                    {
                        relativeTransformation = beginTransformation;
                        relativeTransformation.Invert();
                        if (!operation.IsInverse)
                            relativeTransformation.Prepend(endTransformation);
                        else
                            relativeTransformation.Append(endTransformation);
                    }

                    // Get the step
                    IEnumerable<Point> points = ((PointPath)uxStep.Children[Operation.Operations.IndexOf(operation)]).Points;

                    // Create the desired arrows
                    if (operation is IStrokeOperation)
                    {
                        // A stroke gets at most three arrows: at its first, middle and last point.
                        // For 7 points those are indices 0, 3 and 6.
                        AddMotionLine(points.First(), relativeTransformation);
                        AddMotionLine(points.ElementAt(points.Count() / 2), relativeTransformation);
                        AddMotionLine(points.Last(), relativeTransformation);
                    }
                    else if (operation is IElementOperation)
                    {
                        // The loop starts at index 1, so the first hull point gets no arrow. Every
                        // other vertex gets one unless an existing arrow lies too close.
                        for (int i = 1; i < points.Count(); i++)
                        {
                            Point p = points.ElementAt(i);
                            AddMotionLine(p, relativeTransformation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An arrow is kept only if no existing arrow's start point lies within 10 units of the new
        /// arrow's line.
        /// </summary>
        private void AddMotionLine(Point p, Matrix relative)
        {
            // A point that the transformation leaves in place has no direction to show
            if (relative.Transform(p) == p)
                return;

            // Create the motion line
            ArrowLine motionLine = GetMotionLine(p, relative);

            // Check if the way is already taken - if not, add the line
            if(!IsOtherMotionLineNear(motionLine, 10))
                uxMotionLines.Children.Add(motionLine);
        }
        /// <summary>
        /// The arrow starts at p and points toward where the relative matrix sends p. A vector
        /// shorter than ten times MinimumMotionLineLength is scaled up to exactly that length, and
        /// only a tenth of it is drawn. With the default 15, a 30-unit move becomes 150 and is
        /// drawn 15 long, while a 400-unit move is drawn 40 long. A zero vector never reaches this
        /// method, because AddMotionLine returns first for points the matrix leaves in place.
        /// </summary>
        private ArrowLine GetMotionLine(Point p, Matrix relative)
        {            
            // The start-point is at p
            Point p1 = p;

            // The end-point is relative to the start-point
            Vector arrow = relative.Transform(p1) - p1;

            // If the arrow is too short, extend it until it becomes long enough
            if (arrow.LengthSquared < MinimumMotionLineLength * 10 * MinimumMotionLineLength * 10)
                arrow *= ((MinimumMotionLineLength * 10) / Math.Sqrt(arrow.LengthSquared));

            // Create the start and pointer-end point
            Point p2 = p1;
            Point p3 = p1 + arrow * 0.1;

            // Create the arrow object to be added to the grid
            ArrowLine line = new ArrowLine
            {
                StrokeThickness = 2,
                Stroke = StepColor,
                X1 = p2.X,
                Y1 = p2.Y,
                X2 = p3.X,
                Y2 = p3.Y,
                ArrowLength = 5,
                IsArrowClosed = true,
            };

            return line; // Add the arrow
        }
        /// <summary>
        /// Fits an algebraic line through the new arrow's two endpoints. It reports true as soon as
        /// the start point of any arrow already in uxMotionLines gives an absolute fit.Distance
        /// below distance.
        /// </summary>
        private bool IsOtherMotionLineNear(ArrowLine line, double distance)
        {
            // Create an algebraic line
            LineFitting.AlgebraicLine fit = new LineFitting.AlgebraicLine(line.X1, line.Y1, line.X2, line.Y2);

            // Check if there is already another line in the position
            foreach (UIElement element in uxMotionLines.Children)
            {
                // Only ArrowLine children are compared; any other element in the layer is ignored.
                if (element is ArrowLine)
                {
                    Point p = new Point(((ArrowLine)element).X1, ((ArrowLine)element).Y1);
                    if (Math.Abs(fit.Distance(p)) < distance)
                        return true;
                }
            }

            // If no other motion line is near, then return false
            return false;
        }
    }
}
