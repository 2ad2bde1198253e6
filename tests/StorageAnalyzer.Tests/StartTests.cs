/*
 * Tests drive a simulated phone and read back its screen as text. Each check taps a control or
 * presses back, then matches the page name and labels that the run returns. Two usings dispose the
 * phone and its run together.
 */
using Xunit;

namespace StorageAnalyzer.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWithRootAccessShowsTheStatusesAndGreysWhatNeedsAScan()
        {
            using (TestPhone phone = new TestPhone())
            using (PhoneRun run = phone.Start())
            {
                // The screen text starts with the page name and lists each tile label followed by
                // its colour. Labels shown with #FFFFFFFF are enabled, and those shown with
                // #66FFFFFF are greyed.
                Assert.StartsWith("MainPage", run.Screen);
                Assert.Contains("最后扫描时间：无", run.Screen);
                Assert.Contains("已获得root权限 #FFFFFFFF", run.Screen);
                Assert.Contains("点击扫描 #FFFFFFFF", run.Screen);
                Assert.Contains("分析 #66FFFFFF", run.Screen);
                Assert.Contains("清理 #66FFFFFF", run.Screen);
                Assert.Contains("没有可用的扫描点 #66FFFFFF", run.Screen);

                // Analyze and Clean stay shut until a scan.
                Assert.StartsWith("MainPage", run.Type("tap GridButtonAnalyze"));
                Assert.StartsWith("MainPage", run.Type("tap GridButtonClean"));
            }
        }

        [Fact]
        public void StartWithoutRootAccessGreysScanAndItsTapDoesNothing()
        {
            using (TestPhone phone = new TestPhone())
            using (PhoneRun run = new PhoneRun(null, phone.Home))
            {
                Assert.Contains("未获得root权限", run.Screen);
                Assert.Contains("扫描 #66FFFFFF", run.Screen);
                string before = run.Screen;
                // An identical screen proves the greyed tap neither navigates nor changes any
                // label.
                Assert.Equal(before, run.Type("tap GridButtonScan"));
            }
        }

        [Fact]
        public void RootTileAboutLinkSwitchAndBackCloseTheApp()
        {
            using (TestPhone phone = new TestPhone())
            using (PhoneRun run = phone.Start())
            {
                Assert.StartsWith("UnlockPage", run.Type("tap GridButtonRoot"));
                Assert.StartsWith("MainPage", run.Type("back"));
                Assert.StartsWith("About", run.Type("tap hyperlinkAbout"));
                Assert.Contains("关于", run.Screen);
                Assert.StartsWith("MainPage", run.Type("back"));
                // After a switch, the root status must still show.
                Assert.StartsWith("MainPage", run.Type("switch"));
                Assert.Contains("已获得root权限", run.Screen);
                // Back from MainPage returns empty text and ends the run.
                Assert.Equal("", run.Type("back"));
                Assert.True(run.HasExited);
            }
        }
    }
}
