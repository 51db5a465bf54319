using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Pinboard.DataModel
{
    /// <summary>
    /// The content of a document: its boards (Models, one active), the notes behind the board
    /// (Background), the page background image (TiledBackground, with the fixed Guid
    /// TiledBackgroundItemGuid), the page size, the pages in use and the page shown (CurrentPage).
    /// </summary>
    [DataContract(IsReference = true)]
    public class DataModelCollection : DataModelBase
    {
        /// <summary>
        /// The identity of the page background image in a live session.
        /// </summary>
        public static readonly Guid TiledBackgroundItemGuid = new Guid("5b9a3c4e-2f1d-4e8a-9c7b-0d6e1f2a3b4c");

        private ItemCollection _activeModel;
        private PageModel _currentPage;
        private InkItem _tiledBackground;

        public DataModelCollection(double pageWidth, double pageHeight)
        {
            PageWidth = pageWidth;
            PageHeight = pageHeight;
            Initialize();
            Models.Add(new ItemCollection());
            _activeModel = Models[0];
        }

        [DataMember]
        public List<ItemCollection> Models { get; private set; }

        [DataMember]
        public ItemCollection ActiveModel
        {
            get { return _activeModel; }
            set { SetProperty(ref _activeModel, value); }
        }

        [DataMember]
        public ContentItemCollection Background { get; private set; }

        [DataMember]
        public InkItem TiledBackground
        {
            get { return _tiledBackground; }
            set { SetProperty(ref _tiledBackground, value); }
        }

        [DataMember]
        public double PageWidth { get; private set; }

        [DataMember]
        public double PageHeight { get; private set; }

        [DataMember]
        public ObservableCollection<PageModel> Pages { get; private set; }

        [DataMember]
        public PageModel CurrentPage
        {
            get { return _currentPage; }
            set { SetProperty(ref _currentPage, value); }
        }

        private void Initialize()
        {
            Models = new List<ItemCollection>();
            Background = new ContentItemCollection();
            Pages = new ObservableCollection<PageModel>();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
        }
    }
}
