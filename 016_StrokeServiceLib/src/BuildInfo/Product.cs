namespace StrokeServiceLib.BuildInfo {
    public static class Product {
        /// <summary>
        /// Const, so other assemblies compile the value in.
        /// </summary>
        public const string Name = "StrokeServiceLib";
    }
}
