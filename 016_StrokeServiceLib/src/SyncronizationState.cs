/*
 * Values passed to OnFetchingDataFromDb: the start, end or error of a fetch.
 */
namespace StrokeServiceLib
{
    public enum SyncronizationState
    {
        Start,
        End,
        Error
    }
}
