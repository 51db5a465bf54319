using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using InputFramework.MultiUserControls.Ink;
using Pinboard.DataModel;
using Pinboard.Utilities.ColorScheme;

namespace Pinboard.View
{
    /// <summary>
    /// The twine of one connection on a twine canvas. A permanent connection (with an
    /// ItemConnection) is drawn as TightTwine in the connection's colour, thickness and dash
    /// style; the loose twine a user drags from a pin (no ItemConnection yet) is LooseTwine.
    /// The line runs from one end point to the other in the coordinates of VisualReference.
    /// </summary>
    public class Connection
    {
        private readonly IViewModel _viewModel;
        private readonly Line _line;
        private bool _generallyInvisible;

        public Connection(IViewModel viewModel, UIElement visualReference, ItemConnection itemConnection,
                          ContentItem origin, IConnectable originConnectable, Point from, Point to,
                          ContentItem target, IConnectable targetConnectable)
        {
            _viewModel = viewModel;
            VisualReference = visualReference;
            ItemConnection = itemConnection;
            Origin = origin;
            OriginConnectable = originConnectable;
            Target = target;
            TargetConnectable = targetConnectable;

            _line = new Line { IsHitTestVisible = false, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round };
            SetEndPoints(from, to);

            if (itemConnection != null)
            {
                ApplyStyle();
                itemConnection.PropertyChanged += OnItemConnectionPropertyChanged;
            }
            else
            {
                _line.Stroke = Brushes.Gray;
                _line.StrokeThickness = 2;
                _line.StrokeDashArray = new DoubleCollection { 2, 2 };
            }
        }

        public ItemConnection ItemConnection { get; }

        public UIElement VisualReference { get; }

        public ContentItem Origin { get; }

        public ContentItem Target { get; }

        public IConnectable OriginConnectable { get; }

        public IConnectable TargetConnectable { get; }

        /// <summary>
        /// The item the model connects at the origin (found by the connection's id); the shown
        /// origin when the model does not hold it.
        /// </summary>
        public ContentItem ActualOrigin =>
            ItemConnection != null ? _viewModel?.GetContentItemByGUID(ItemConnection.OriginGUID, includeStackedItems: true) ?? Origin : Origin;

        public ContentItem ActualTarget =>
            ItemConnection != null ? _viewModel?.GetContentItemByGUID(ItemConnection.TargetGUID, includeStackedItems: true) ?? Target : Target;

        public Shape TightTwine => ItemConnection != null ? _line : null;

        public Shape LooseTwine => ItemConnection == null ? _line : null;

        public Point From => new Point(_line.X1, _line.Y1);

        public Point To => new Point(_line.X2, _line.Y2);

        /// <summary>
        /// Hides the twine (e.g. while an end is hidden or both ends overlap).
        /// </summary>
        public bool GenerallyInvisible
        {
            get { return _generallyInvisible; }
            set
            {
                _generallyInvisible = value;
                _line.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public void SetEndPoints(Point from, Point to)
        {
            _line.X1 = from.X;
            _line.Y1 = from.Y;
            _line.X2 = to.X;
            _line.Y2 = to.Y;
        }

        /// <summary>
        /// The twine as a two-point stroke, for crossing tests with ink.
        /// </summary>
        public Stroke YarnLine()
        {
            return new Stroke(new StylusPointCollection(new[] { new StylusPoint(_line.X1, _line.Y1), new StylusPoint(_line.X2, _line.Y2) }));
        }

        public void Detach()
        {
            if (ItemConnection != null)
            {
                ItemConnection.PropertyChanged -= OnItemConnectionPropertyChanged;
            }
        }

        private void ApplyStyle()
        {
            var style = new ConnectionVisualNoteStyle(ItemConnection.ColorID, ItemConnection.StyleID, ItemConnection.DashStyleID);
            _line.Stroke = style.Stroke;
            _line.StrokeThickness = style.StrokeThickness;
            _line.StrokeDashArray = new DoubleCollection(style.StrokeDashStyle.Dashes.ToList());
        }

        private void OnItemConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ItemConnection.ColorID) || e.PropertyName == nameof(ItemConnection.StyleID) ||
                e.PropertyName == nameof(ItemConnection.DashStyleID))
            {
                ApplyStyle();
            }
        }
    }
}
