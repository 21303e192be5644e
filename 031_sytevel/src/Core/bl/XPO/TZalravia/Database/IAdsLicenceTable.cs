/*
 * Contract for a disposable licence table. It exposes the station identity, user number and admin
 * flag, and covers UOID generation, licence allocation and disconnecting, and adjustment of the
 * dirty-entry and dirty-link counters.
 */
using sytevel.Common.Core;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.Database {

    public interface IAdsLicenceTable : IDisposable {

        string AdsStationNo { get; }
        string AdsStationInfo { get; }
        int User { get; }
        bool IsAdminUser { get; }

        string AdsGetNextUOID(bool incrementDirtyEntries = false);

        void AllocateLicence();

        void Disconnect();

        void AdsDecrementDirtyEntries();
        void AdsAdjustDirtyLinks(int value);
        void AdsRemoveDirtyLinks();

        bool IsAllocated();
    }
}
