using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using InputFramework.MultiUserControls.Utilities.QuadTree;
using Qualadex.Model;

namespace Qualadex.ViewModel
{
    /// <summary>
    /// View model of a content element; its Bounds (for the quad tree and snapping) are the
    /// element's transformed bounds.
    /// </summary>
    public class ContentVM : ViewModelBase, IQuadObject
    {
        public ContentVM(ContentModel model)
        {
            Model = model;
            model.PropertyChanged += OnModelPropertyChanged;
        }

        public ContentModel Model { get; }

        public Rect Bounds => Model.GetTransformedBounds();

        /// <summary>
        /// The model's transformation, for binding as the element's render transform.
        /// </summary>
        public MatrixTransform RenderTransform => new MatrixTransform(Model.Transformation);

        public double Width => Model.Width;

        public double Height => Model.Height;

        public Rect GetTransformedBounds()
        {
            return Model.GetTransformedBounds();
        }

        /// <summary>
        /// Appends matrix to the element's transformation (the element moves in world space).
        /// </summary>
        public void Transform(Matrix matrix)
        {
            Matrix m = Model.Transformation;
            m.Append(matrix);
            Model.Transformation = m;
        }

        /// <summary>
        /// Creates the view model that fits the model's type.
        /// </summary>
        public static ContentVM Create(ContentModel model)
        {
            if (model is ImageModel)
            {
                return new ImageVM((ImageModel)model);
            }
            if (model is TextModel)
            {
                return new TextVM((TextModel)model);
            }
            return new ContentVM(model);
        }

        /// <summary>
        /// Detaches from the model.
        /// </summary>
        public void Detach()
        {
            Model.PropertyChanged -= OnModelPropertyChanged;
        }

        protected virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            if (e.PropertyName == nameof(ContentModel.Transformation) || e.PropertyName == nameof(ContentModel.Width) || e.PropertyName == nameof(ContentModel.Height))
            {
                OnPropertyChanged(nameof(Bounds));
                OnPropertyChanged(nameof(RenderTransform));
            }
        }
    }

    public class ImageVM : ContentVM
    {
        public ImageVM(ImageModel model) : base(model)
        {
        }

        public new ImageModel Model => (ImageModel)base.Model;

        /// <summary>
        /// The image address, for binding as an Image source.
        /// </summary>
        public string Source => Model.Url;

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);
            if (e.PropertyName == nameof(ImageModel.Url))
            {
                OnPropertyChanged(nameof(Source));
            }
        }
    }

    public class TextVM : ContentVM
    {
        public TextVM(TextModel model) : base(model)
        {
        }

        public new TextModel Model => (TextModel)base.Model;

        public string Text => Model.Text;

        public double FontSize => Model.FontSize;
    }
}
