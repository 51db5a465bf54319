// Generated on: 2020-05-12 11:34:51 +0000 


namespace Qualadex.ExplorerExtension.BuildInfo
{
    /// <summary>
    /// Helpers for obtaining product information.
    /// </summary>
    public static class Product
    {
        /// <summary>
        /// The short name of the product, suitable for user display.
        /// </summary>
        public const string Name = "Sketch.ExplorerExtension";
    }
}
