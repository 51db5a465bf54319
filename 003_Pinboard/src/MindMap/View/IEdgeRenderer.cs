using System.Windows;
using System.Windows.Media;

namespace Pinboard.MindMap.View
{
    /// <summary>
    /// Draws the edge between two mind map nodes, on screen (MindMapEdge) and in PDF exports.
    /// </summary>
    public interface IEdgeRenderer
    {
        PathGeometry CreateEdgeGeometry(Point leftEnd, Point rightEnd, double leftArrowHeadSize, double rightArrowHeadSize);

        Matrix GetArrowHeadTransformation(Point headPoint, Vector direction, double arrowHeadSize);
    }
}
