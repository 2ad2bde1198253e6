/*
 * Drives the app end to end through a PhoneRun: each test lays files out in a TestPhone's
 * temporary file system, scans from the main page, opens the Analyze page and reads screen lines
 * such as "[3] Application 1KB >". The first test checks the category rows, the per-app list
 * ordered largest first and one app's Install and Data split. The second walks the folder pivot
 * into folders and out again. Both press back until MainPage shows, so each level is checked to
 * return to the one before it.
 */
using System.IO;
using Xunit;

namespace StorageAnalyzer.Tests
{
    public class AnalyzeTests
    {
        /// <summary>
        /// Writes a manifest holding the title, one install file and one data file, and returns
        /// their combined size in bytes. The manifest counts at its UTF-8 length, as TestPhone.Add
        /// reports it, so multibyte titles are counted in full.
        /// </summary>
        static long App(TestPhone phone, string folder, string title, int install, int data)
        {
            return phone.Add("Applications/Install/" + folder + "/Install/WMAppManifest.xml", "<Deployment><App Title=\"" + title + "\"/></Deployment>")
                + phone.Add("Applications/Install/" + folder + "/Install/app.dll", install)
                + phone.Add("Applications/Data/" + folder + "/Data/data.dat", data);
        }

        [Fact]
        public void CategoriesShowTheMediaTheAppsLargestFirstAndOtherAndBackGoesUpALevel()
        {
            using (TestPhone phone = new TestPhone())
            {
                phone.Add("My Documents/Zune/Content/0200/v.wmv", 3072);
                phone.Add("My Documents/Zune/Content/0100/m.mp3", 2048);
                phone.Add("My Documents/Zune/Content/0300/p.jpg", 1536);
                phone.Add("Windows/w.dat", 4096);
                long small = App(phone, "{1b9e7d2c-3a4f-4c5b-8d6e-7f8091a2b3c4}", "小应用", 100, 100);
                long large = App(phone, "{8c2a1f3e-5b7d-4e1a-9f0c-2d3b4a5c6e7f}", "大应用", 10000, 1000);
                // Its folder name is not a GUID: its bytes are still expected in the Application
                // row, but it gets no row of its own in the app list.
                long notAnApp = App(phone, "NotAGuid", "不是应用", 50000, 1);
                using (PhoneRun run = phone.Start())
                {
                    TestPhone.Scan(run);
                    Assert.StartsWith("Analyze", run.Type("tap GridButtonAnalyze"));
                    // The mark shows once the apps have loaded.
                    run.WaitFor("[3] Application " + Helper.FormatFileSizeString(small + large + notAnApp) + " >");
                    Assert.Contains("[0] 视频 3KB", run.Screen);
                    Assert.Contains("[1] 音乐 2KB", run.Screen);
                    // 1536 bytes shows as 1.5KB; the Other row below holds the 4096 bytes in
                    // Windows.
                    Assert.Contains("[2] 图片 1.5KB", run.Screen);
                    Assert.Contains("[4] Other 4KB", run.Screen);

                    run.Type("select MainListBox 3");
                    run.WaitFor("[1] 小应用 " + Helper.FormatFileSizeString(small) + " >");
                    // The larger app sits at index 0 although it was added second.
                    Assert.Contains("[0] 大应用 " + Helper.FormatFileSizeString(large) + " >", run.Screen);
                    Assert.DoesNotContain("[2]", run.Screen);

                    run.Type("select MainListBox 0");
                    // Install is the app's total less its 1000 data bytes, that is, the manifest
                    // plus 10000; Data shows in bytes with a thousands separator.
                    Assert.Contains("[0] Install " + Helper.FormatFileSizeString(large - 1000), run.Screen);
                    Assert.Contains("[1] Data 1,000Bytes", run.Screen);

                    Assert.Contains("[0] 大应用", run.Type("back"));
                    Assert.Contains("[0] 视频", run.Type("back"));
                    Assert.StartsWith("MainPage", run.Type("back"));
                }
            }
        }

        [Fact]
        public void FoldersOpenTheirChildrenButFilesAndEmptyFoldersDoNotAndBackGoesUp()
        {
            using (TestPhone phone = new TestPhone())
            {
                phone.Add("Windows/a/f1", 2048);
                phone.Add("Windows/a/rom.dll", 100, readOnly: true);
                // This empty folder checks that 空 is shown in place of a size and that selecting
                // it opens nothing.
                Directory.CreateDirectory(Path.Combine(phone.Root, "Windows/empty"));
                // Every phone has these, and the categories look for them.
                Directory.CreateDirectory(Path.Combine(phone.Root, "Applications/Install"));
                Directory.CreateDirectory(Path.Combine(phone.Root, "Applications/Data"));
                phone.Add("Windows/z.dat", 1024);
                using (PhoneRun run = phone.Start())
                {
                    TestPhone.Scan(run);
                    run.Type("tap GridButtonAnalyze");
                    run.Type("select StorageAnalyzerPivot 1");
                    // Windows is at index 9 of the folder list. Its 3KB is f1's 2048 bytes plus
                    // z.dat's 1024, with rom.dll's 100 read-only bytes left out.
                    run.WaitFor("[9] Windows 3KB");
                    Assert.Contains("[0] Application Data 空", run.Screen);

                    run.Type("select FolderListBox 9");
                    run.WaitFor("[0] a 2KB");
                    Assert.Contains("[1] empty 空", run.Screen);
                    string windows = run.Screen;
                    Assert.Contains("[2] z.dat 1,024Bytes", windows);
                    // Selecting a file (index 2) or an empty folder (index 1) must leave the
                    // screen exactly as it was.
                    Assert.Equal(windows, run.Type("select FolderListBox 2"));
                    Assert.Equal(windows, run.Type("select FolderListBox 1"));

                    run.Type("select FolderListBox 0");
                    run.WaitFor("[0] f1 2KB");
                    // The read-only file is not listed at all inside its folder.
                    Assert.DoesNotContain("rom.dll", run.Screen);

                    // Back from a subfolder restores the identical screen of its parent.
                    Assert.Equal(windows, run.Type("back"));
                    Assert.Contains("[9] Windows 3KB", run.Type("back"));
                    Assert.StartsWith("MainPage", run.Type("back"));
                }
            }
        }
    }
}
