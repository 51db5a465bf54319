using System;
using System.Globalization;

namespace KinectNetworkLibrary
{
    /// <summary>
    /// The line-based wire format between the tracking server and TCPClient: UTF-8 text, one
    /// message a line, fields separated by spaces, numbers in invariant culture:
    ///   position ID X Z D   -> KinectPositionData (ID, AbsoluteX, AbsoluteZ, DistanceZ)
    ///   lostuser ID         -> KinectLostUserData
    ///   losttracking ID     -> KinectLostTrackingData
    /// </summary>
    public static class TrackingWireFormat
    {
        /// <summary>
        /// Returns the message of one line, or null when the line is not one of the three forms.
        /// </summary>
        public static object Parse(string line)
        {
            var fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length < 2 || !int.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int id))
            {
                return null;
            }

            switch (fields[0].ToLowerInvariant())
            {
                case "position":
                    if (fields.Length == 5
                        && TryParseNumber(fields[2], out double x)
                        && TryParseNumber(fields[3], out double z)
                        && TryParseNumber(fields[4], out double distance))
                    {
                        return new KinectPositionData { ID = id, AbsoluteX = x, AbsoluteZ = z, DistanceZ = distance };
                    }
                    return null;
                case "lostuser":
                    return fields.Length == 2 ? new KinectLostUserData { ID = id } : null;
                case "losttracking":
                    return fields.Length == 2 ? new KinectLostTrackingData { ID = id } : null;
                default:
                    return null;
            }
        }

        private static bool TryParseNumber(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
