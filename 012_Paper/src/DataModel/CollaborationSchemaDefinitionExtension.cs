/*
 * Converts collaboration schema page definitions into local page data models, either by building a
 * new model or by overwriting an existing one in place. ToModel creates the model with only its Id
 * set, then delegates to the typed Update, so creation and remote updates share one mapping. The
 * untyped Update logs any definition that is not a paper page and returns null for it.
 */
using InputFramework.MultiUserControls.Ink;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.MultiUserControls.Drawing;
using PaperInterop;
using RemoteCollaboration.CollaborationSchema;
using Stroke = InputFramework.MultiUserControls.Ink.Stroke;

namespace Paper.DataModel
{
    public static class CollaborationSchemaDefinitionExtension
    {
        /// <summary>
        /// Returns null for any definition that is not a PaperPageDefinition. The Id string is
        /// parsed by the Guid constructor, which throws on a malformed string.
        /// </summary>
        public static PageDataModel ToModel(this ModelDefinition modelDefinition)
        {
            var paperPageDefinition = modelDefinition as PaperPageDefinition;
            if (paperPageDefinition == null) return null;

            var pageDataModel = new PageDataModel
            {
                Id = new Guid(paperPageDefinition.Id)
            };
            pageDataModel.Update(paperPageDefinition);
            return pageDataModel;
        }

        public static PageDataModel Update(this PageDataModel pageDataModel, ModelDefinition modelDefinition)
        {
            var paperPageDefinition = modelDefinition as PaperPageDefinition;
            if (paperPageDefinition != null) return pageDataModel.Update(paperPageDefinition);
            
            Trace.TraceError($"received {modelDefinition?.GetType().Name} for a {pageDataModel.GetType().Name}");
            return null;
        }

        public static PageDataModel Update(this PageDataModel pageDataModel, PaperPageDefinition paperPageDefinition)
        {
            pageDataModel._extraData = paperPageDefinition._extraData;
            pageDataModel.PageAddress = paperPageDefinition.PageAddress;
            // Live and frozen are opposites: IsLivePage true gives IsFrozen false, and
            // ToDefinition inverts it back.
            pageDataModel.IsFrozen = !paperPageDefinition.IsLivePage;
            pageDataModel.PageNumber = paperPageDefinition.PageNumber;

            pageDataModel.BackgroundImageUri = paperPageDefinition.BackgroundUrl;
            // When the string does not convert to a Color, the page falls back to white.
            pageDataModel.BackgroundColor = ColorConverter.ConvertFromString(paperPageDefinition.BackgroundColor) as Color? ?? Colors.White;
            pageDataModel.Width = paperPageDefinition.Width;
            pageDataModel.Height = paperPageDefinition.Height;
            pageDataModel.Orientation = paperPageDefinition.Orientation;
            pageDataModel.IsHidden = paperPageDefinition.IsHidden;
            // Strokes are rebuilt from scratch on every update, so any local stroke missing from
            // the definition is dropped.
            if (pageDataModel.Strokes == null) pageDataModel.Strokes = new ObservableStrokeCollection();
            pageDataModel.Strokes.Clear();
            // Empty point arrays are skipped and pressure is narrowed to float. Width, height and
            // curve fitting come from the application settings rather than from the definition, so
            // they are not carried across.
            pageDataModel.Strokes.Add(new ObservableStrokeCollection(
                paperPageDefinition.Strokes.Where(strokePoints => strokePoints.Length > 0)
                    .Select(strokePoints => new Stroke(
                        new ObservableStylusPointCollection(strokePoints.Select(point =>
                            new StylusPoint(point.X, point.Y, (float) point.F))),
                        new DrawingAttributes
                        {
                            Width = Settings.Default.PenThickness,
                            Height = Settings.Default.PenThickness,
                            FitToCurve = Settings.Default.StrokeFitToCurve
                        }))));

            pageDataModel.Owner = paperPageDefinition.Owner;

            return pageDataModel;
        }
    }
}
