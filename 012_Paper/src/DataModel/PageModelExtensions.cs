/*
 * Maps a local page data model to a PaperPageDefinition for sending, mirroring the schema
 * extension's Update. IsFrozen is inverted into IsLivePage, the background color becomes an ARGB
 * hex string for ColorConverter to read back, and each stroke becomes an array of points that keep
 * their pressure factor.
 */
using InputFramework.MultiUserControls.Ink;
using System.Linq;
using InputFramework.MultiUserControls.Drawing;
using RemoteCollaboration;
using RemoteCollaboration.CollaborationSchema;

namespace Paper.DataModel
{
    public static class PageModelExtensions
    {
        public static PaperPageDefinition ToDefinition(this PageDataModel pageDataModel)
        {
            var modelDefinition = new PaperPageDefinition
            {
                Id = pageDataModel.Id.ToSchemaIdString(),
                PageAddress = pageDataModel.PageAddress,
                IsLivePage = !pageDataModel.IsFrozen,
                PageNumber = pageDataModel.PageNumber,
                Owner = pageDataModel.Owner,
                BackgroundUrl = pageDataModel.BackgroundImageUri,
                BackgroundColor = pageDataModel.BackgroundColor.ToARGBHexString(),
                Width = pageDataModel.Width,
                Height = pageDataModel.Height,
                Orientation = pageDataModel.Orientation,
                IsHidden = pageDataModel.IsHidden,
                Strokes = pageDataModel.Strokes.Select(stroke => stroke.StylusPoints
                        .Select(point => new PointDefinition(point.X, point.Y, point.PressureFactor))
                        .ToArray()).ToList()
            };
            // The extra data is passed along so that the receiving side's Update can copy it back
            // onto its model.
            modelDefinition._extraData = pageDataModel._extraData;

            return modelDefinition;
        }
    }
}
