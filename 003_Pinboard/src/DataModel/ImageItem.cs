using System.Runtime.Serialization;
using FlowInterop;

namespace Pinboard.DataModel
{
    /// <summary>
    /// An image note as another client of a live session may send it (the board shows images as ink
    /// notes with an image: InkItem(ImageItem)).
    /// </summary>
    [DataContract(IsReference = true)]
    public class ImageItem : ContentSourceItem
    {
        protected override FlowContentItemDefinition CreateDefinition()
        {
            return new FlowContentItemDefinition { ItemType = FlowContentItemDefinition.ImageType };
        }
    }
}
