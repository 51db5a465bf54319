/*
 * Flattens offline data entries into pattern addresses. Each entry yields one address per listed
 * page, or a single address with page -1 when it has no page list. The sequence is lazy, so the
 * array is read only as it is enumerated.
 */
using System.Collections.Generic;
using TelroFen;

namespace SollaTroServer
{
    static class OfflineDataExtension
    {
        public static IEnumerable<PatternAddress> ToPatternAddresses(this Neosmartpen.Net.OfflineDataInfo[] @this)
        {
            foreach (var offlineDataInfo in @this)
            {
                if (offlineDataInfo.Pages == null)
                {
                    yield return new PatternAddress(offlineDataInfo.Section, offlineDataInfo.Owner, offlineDataInfo.Note, -1);
                }
                else
                {
                    foreach (var page in offlineDataInfo.Pages)
                    {
                        yield return new PatternAddress(offlineDataInfo.Section, offlineDataInfo.Owner, offlineDataInfo.Note, page);
                    }
                }
            }
        }
    }
}
