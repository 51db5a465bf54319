using System;

namespace InterchangeFormat.Pinboard
{
    /// <summary>
    /// Board content on the clipboard or in a drag and drop, under the data format PinboardMIME, with the
    /// device and the application it was copied from.
    /// </summary>
    [Serializable]
    public class PinboardTransferObject
    {
        public const string PinboardMIME = "x-app/pinboard";

        public PinboardTransferObject(string sourceDevice, string sourceApplication)
        {
            SourceDevice = sourceDevice;
            SourceApplication = sourceApplication;
        }

        public string SourceDevice { get; }

        public string SourceApplication { get; }

        public PinboardContentObject Object { get; set; } = new PinboardContentObject();
    }
}
