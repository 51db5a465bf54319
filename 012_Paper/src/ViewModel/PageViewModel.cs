using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using InputFramework.MultiUserControls.Ink;
using Paper.DataModel;

namespace Paper.ViewModel
{
    /// <summary>
    /// A page of the document as the views show it. Every property change of the page's model is
    /// raised again under the same name here.
    /// </summary>
    public class PageViewModel : ItemViewModel
    {
        private Point _lastInputPoint;
        private SolidColorBrush _colorBrush;
        private ImageSource _background;

        public PageViewModel(PageDataModel model)
        {
            Model = model;
            Model.PropertyChanged += OnModelPropertyChanged;
        }

        public PageDataModel Model { get; }

        public Guid Id => Model.Id;

        public string PageAddress => Model.PageAddress;

        public int PageNumber => Model.PageNumber;

        /// <summary>
        /// The page's group and page number as groups list them.
        /// </summary>
        public PageAddressNumberPair PageIdentifier => new PageAddressNumberPair(Model.PageAddress, Model.PageNumber);

        /// <summary>
        /// The note the page belongs to ("section.owner.note").
        /// </summary>
        public string PaperType => PageAddressNumberPair.GetPaperType(Model.PageAddress);

        public double Width
        {
            get { return Model.Width; }
            set { Model.Width = (int)Math.Round(value); }
        }

        public double Height
        {
            get { return Model.Height; }
            set { Model.Height = (int)Math.Round(value); }
        }

        /// <summary>
        /// Rotation in degrees; the views turn it in steps of 90 (up to 360).
        /// </summary>
        public int Orientation
        {
            get { return Model.Orientation; }
            set { Model.Orientation = value; }
        }

        public bool IsHidden
        {
            get { return Model.IsHidden; }
            set { Model.IsHidden = value; }
        }

        public Point Center
        {
            get { return Model.Center; }
            set { Model.Center = value; }
        }

        public ObservableStrokeCollection Strokes => Model.Strokes;

        public string PenSerial => Model.PenSerial;

        public Color PenColor => Model.PenColor;

        public DateTime LastModified => Model.LastModified;

        /// <summary>
        /// Where the pen was last seen on the page (page coordinates); the page shows a pointer
        /// there.
        /// </summary>
        public Point LastInputPoint
        {
            get { return _lastInputPoint; }
            set
            {
                _lastInputPoint = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The page's paper colour.
        /// </summary>
        public Brush ColorBrush
        {
            get
            {
                if (_colorBrush == null)
                {
                    _colorBrush = new SolidColorBrush(Model.BackgroundColor);
                    _colorBrush.Freeze();
                }

                return _colorBrush;
            }
        }

        /// <summary>
        /// The page's printed background (the image at the model's BackgroundImageUri), or null.
        /// </summary>
        public ImageSource Background
        {
            get
            {
                if (_background == null && !string.IsNullOrEmpty(Model.BackgroundImageUri))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(Model.BackgroundImageUri, UriKind.RelativeOrAbsolute);
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                    image.Freeze();
                    _background = image;
                }

                return _background;
            }
        }

        /// <summary>
        /// The orientation as one of 0, 90, 180, 270 (the nearest quarter turn).
        /// </summary>
        public double GetAlignedOrientation()
        {
            double quarterTurns = Math.Round(Orientation / 90.0) % 4;
            if (quarterTurns < 0)
            {
                quarterTurns += 4;
            }

            return quarterTurns * 90;
        }

        /// <summary>
        /// The width the page takes on screen at its orientation.
        /// </summary>
        public double GetAlignedWidth()
        {
            return IsTurnedSideways() ? Height : Width;
        }

        /// <summary>
        /// The height the page takes on screen at its orientation.
        /// </summary>
        public double GetAlignedHeight()
        {
            return IsTurnedSideways() ? Width : Height;
        }

        private bool IsTurnedSideways()
        {
            double orientation = GetAlignedOrientation();
            return orientation == 90 || orientation == 270;
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PageDataModel.BackgroundColor))
            {
                _colorBrush = null;
                OnPropertyChanged(nameof(ColorBrush));
            }
            else if (e.PropertyName == nameof(PageDataModel.BackgroundImageUri))
            {
                _background = null;
                OnPropertyChanged(nameof(Background));
            }
            else if (e.PropertyName == nameof(PageDataModel.PageAddress))
            {
                OnPropertyChanged(nameof(PaperType));
            }
            else if (e.PropertyName == nameof(PageDataModel.PenColor))
            {
                // The filter panel regroups the pages by pen on "Pens".
                OnPropertyChanged("Pens");
            }

            OnPropertyChanged(e.PropertyName);
        }
    }
}
