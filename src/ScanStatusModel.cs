/*
 * Plain status record that the main view model stores in application settings.
 */
namespace StorageAnalyzer
{
    using System;

    public class ScanStatusModel
    {
        public DateTime LastScanTime;
        public bool IsScanning;
        public long TotalSize;
    }
}
