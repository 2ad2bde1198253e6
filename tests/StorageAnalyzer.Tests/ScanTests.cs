/*
 * Checks scanning through separate app processes. A scan counts only files that are not read-only,
 * and its result survives a restart. A cancelled scan, or one whose process was killed, leaves the
 * previous scan's status and database in place. The last two tests share a phone scanned once with
 * 2KB and then grown by 10000 one-byte files, so a second scan is still running when it is
 * interrupted.
 */
using System;
using Xunit;

namespace StorageAnalyzer.Tests
{
    public class ScanTests
    {
        [Fact]
        public void ScanCountsTheFilesThatAreNotReadOnlyAndItsStatusLasts()
        {
            using (TestPhone phone = new TestPhone())
            {
                phone.Add("My Documents/a.txt", 1000);
                phone.Add("Windows/sub/b.dat", 1048);
                // The expected total is 1000 + 1048 = 2048 bytes, shown as 2KB; this 5000-byte
                // read-only file is left out.
                phone.Add("Windows/rom.dll", 5000, readOnly: true);
                using (PhoneRun run = phone.Start())
                {
                    Assert.StartsWith("ScanNow", run.Type("tap GridButtonScan"));
                    run.Type("tap buttonScanNow");
                    run.WaitFor("最后扫描点");
                    // Once the scan has ended, the cancel button stays disabled.
                    Assert.Contains("buttonCancelScan: 取消扫描 [disabled]", run.Screen);
                    Assert.StartsWith("MainPage", run.Type("back"));
                    Assert.Contains("最后一次扫描: " + DateTime.Now.ToShortDateString(), run.Screen);
                    Assert.Contains("总大小: 2KB #FFFFFFFF", run.Screen);
                    Assert.Contains("清理 #FFFFFFFF", run.Screen);
                    Assert.StartsWith("Clean", run.Type("tap GridButtonClean"));
                }
                // A new process with the same Home reads the isolated store the first run wrote,
                // so the status comes from that scan.
                using (PhoneRun again = phone.Start())
                {
                    Assert.Contains("最后扫描时间: ", again.Screen);
                    Assert.Contains("总大小: 2KB #FFFFFFFF", again.Screen);
                }
            }
        }

        /// <summary>
        /// A phone scanned once with 2KB in Windows, then given files enough that a scan in a new
        /// process is still running when it is cancelled or killed.
        /// </summary>
        static TestPhone ScannedThenGrown()
        {
            TestPhone phone = new TestPhone();
            phone.Add("Windows/a.dat", 2048);
            using (PhoneRun run = phone.Start())
                TestPhone.Scan(run);
            phone.AddMany("Windows/many", 10000);
            return phone;
        }

        /// <summary>
        /// The status and the database are those of the first scan.
        /// </summary>
        static void AssertFirstScan(PhoneRun run)
        {
            // Only the 2048 bytes of the first scan show, none of the 10000 files added since.
            Assert.Contains("总大小: 2KB", run.Screen);
            run.Type("tap GridButtonAnalyze");
            run.Type("select StorageAnalyzerPivot 1");
            run.WaitFor("Windows 2KB");
        }

        [Fact]
        public void CancelGoesBackAtOnceAndTheDatabaseOfThePreviousScanReturns()
        {
            using (TestPhone phone = ScannedThenGrown())
            using (PhoneRun run = phone.Start())
            {
                run.Type("tap GridButtonScan");
                // Both commands are typed at once, so the cancel arrives while the scan runs; the
                // screen that follows must already be MainPage.
                Assert.StartsWith("MainPage", run.Type("tap buttonScanNow", "tap buttonCancelScan"));
                // The status line of the previous scan appears only after the cancelled work ends.
                run.WaitFor("最后一次扫描");
                AssertFirstScan(run);
            }
        }

        [Fact]
        public void AScanThatDiedWithTheProcessIsRolledBackAtTheNextStart()
        {
            using (TestPhone phone = ScannedThenGrown())
            {
                using (PhoneRun run = phone.Start())
                {
                    run.Type("tap GridButtonScan");
                    Assert.Contains("扫描中...", run.Type("tap buttonScanNow"));
                    // Leaving the page while a scan runs shows the in-progress notice. Disposing
                    // the run then kills the process with the scan unfinished.
                    Assert.Contains("扫描过程中", run.Type("back"));
                }
                // The next start shows the first scan's time and data, not a partial result.
                using (PhoneRun run = phone.Start())
                {
                    Assert.Contains("最后扫描时间: ", run.Screen);
                    AssertFirstScan(run);
                }
            }
        }
    }
}
