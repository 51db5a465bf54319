using System;
using System.Collections.Generic;

namespace InterchangeFormat.Paper
{
    /// <summary>
    /// Pages copied from Paper.
    /// </summary>
    [Serializable]
    public class PaperContentObject
    {
        public List<PaperTransferPage> Pages { get; set; } = new List<PaperTransferPage>();
    }
}
