using InkCanvas = InputFramework.MultiUserControls.Controls.InkCanvas;

namespace Pinboard.View.Viewer.Ink
{
    /// <summary>
    /// Switches an ink canvas between drawing its strokes and showing them as one texture.
    /// </summary>
    public static class StrokeTexture
    {
        /// <summary>
        /// Shows the strokes as a new texture rendered at lodFactor when asTexture is set,
        /// otherwise as strokes.
        /// </summary>
        public static void Refresh(InkCanvas canvas, bool asTexture, double lodFactor)
        {
            if (asTexture)
            {
                canvas.RenderAsTextureLODFactor = lodFactor;
                canvas.AlwaysRenderNewTexture = true;
            }

            // Switching off first makes a canvas that already shows a texture render a new one.
            canvas.RenderAsTexture = false;
            canvas.RenderAsTexture = asTexture;
        }
    }
}
