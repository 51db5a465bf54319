// Stand-in for the data types of the Neo smartpen SDK (Neosmartpen.Net): dots, strokes, offline note
// descriptions, image-processing reports and the parser classes (here: the pens' Bluetooth device classes).
using System.Collections.Generic;

namespace Neosmartpen.Net
{
    public enum DotTypes
    {
        PEN_DOWN = 0,
        PEN_MOVE = 1,
        PEN_UP = 2
    }

    public class Dot
    {
        public int Section, Owner, Note, Page, X, Y, Fx, Fy, Force, Color;
        public long Timestamp;
        public DotTypes DotType { get; set; }
    }

    public class Stroke : List<Dot>
    {
    }

    public class OfflineDataInfo
    {
        public OfflineDataInfo(int section, int owner, int note, int[] pages = null)
        {
            Section = section;
            Owner = owner;
            Note = note;
            Pages = pages;
        }

        public int Section { get; }
        public int Owner { get; }
        public int Note { get; }
        public int[] Pages { get; }
    }

    public enum ErrorType
    {
    }

    public class ImageProcessErrorInfo
    {
        public long Timestamp;
        public int Force, Brightness, ExposureTime, ProcessTime, LabelCount, ErrorCode, ClassType, ErrorCount;
    }

    public class ImageProcessingInfo
    {
        public int Total, Processed, Success, Transferred;
    }

    public class PenProfileReceivedCallbackArgs
    {
    }

    public static class ParserClass
    {
        public const uint PARSER_CLASS_V1 = 0x0500;
        public const uint PARSER_CLASS_V2 = 0x2510;
    }

    public interface IPenComm
    {
    }
}
