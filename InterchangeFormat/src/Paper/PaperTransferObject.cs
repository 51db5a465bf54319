using System;

namespace InterchangeFormat.Paper
{
    /// <summary>
    /// Paper pages on the clipboard or in a drag and drop, under the data format PaperMIME.
    /// </summary>
    [Serializable]
    public class PaperTransferObject
    {
        public const string PaperMIME = "x-app/paper";

        public PaperContentObject Object { get; set; } = new PaperContentObject();
    }
}
