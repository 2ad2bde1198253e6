/*
 * Static helpers for showing error messages from any thread and turning byte counts into short
 * size texts.
 */
namespace StorageAnalyzer
{
    using System.Windows;

    public class Helper
    {
        public static void ErrorMessage(string Message)
        {
            // Queues the box on the UI thread so background code can call this; it returns before
            // the box appears.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                MessageBox.Show(Message);
            });
        }

        public static string FormatFileSizeString(long FileSize)
        {
            double DFileSize = FileSize;
            // Thresholds are strict: 1024 bytes stays in the bytes branch as 1,024Bytes, while
            // 1536 bytes becomes 1.5KB.
            if (DFileSize > 1024 * 1024 * 1024)
            {
                double FileSizeInGB = DFileSize / 1024 / 1024 / 1024;
                return FileSizeInGB.ToString("##,#.##GB");
            }
            else if (DFileSize > 1024 * 1024)
            {
                double FileSizeInMB = DFileSize / 1024 / 1024;
                return FileSizeInMB.ToString("##,#.##MB");
            }
            else if (DFileSize > 1024)
            {
                double FileSizeInKB = DFileSize / 1024;
                return FileSizeInKB.ToString("##,#.##KB");
            }
            else if (DFileSize == 0)
            {
                return "空";
            }
            else
            {
                return DFileSize.ToString("##,#.##Bytes");
            }
        }
    }
}
