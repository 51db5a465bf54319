using RemoteCollaboration.CollaborationSchema;

namespace Qualadex.Model
{
    /// <summary>
    /// An image on the whiteboard; Url is a local file path or a remote address.
    /// </summary>
    public class ImageModel : ContentModel
    {
        private string _url;

        public string Url
        {
            get { return _url; }
            set { SetProperty(ref _url, value); }
        }

        /// <summary>
        /// The collaboration schema's description of this image.
        /// </summary>
        public ModelDefinition ToDefinition()
        {
            return new ImageDefinition
            {
                Id = Id,
                Url = Url
            };
        }
    }
}
