/*
 * Declares saving a pen's details and fetching them back by serial.
 */
using StrokeServiceLib.DataAccessLayer.Domain;

namespace StrokeServiceLib.DataAccessLayer
{
    public interface IPenInfoDao
    {
        void InsertOrUpdatePenInfo(PenInfo penInfo);

        PenInfo GetPenInfo(string penSerial);
    }
}
