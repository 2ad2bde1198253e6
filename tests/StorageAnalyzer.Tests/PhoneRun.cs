using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace StorageAnalyzer.Tests
{
    /// <summary>
    /// Starts the app as the phone does, through stubs/PhoneHost in a process of its own, so that the
    /// app's statics live as long as that process; types commands and reads the screen after each.
    /// </summary>
    sealed class PhoneRun : IDisposable
    {
        readonly Process process;

        /// <param name="phoneRoot">The phone's file system, or null for no root access.</param>
        /// <param name="home">Holds the isolated store, which lasts from one run to the next.</param>
        public PhoneRun(string phoneRoot, string home)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PhoneHost.dll"));
            start.Environment.Remove("PHONE_ROOT");
            if (phoneRoot != null)
                start.Environment["PHONE_ROOT"] = phoneRoot;
            start.Environment["XDG_DATA_HOME"] = home;
            process = Process.Start(start);
            Screen = Read();
        }

        public string Screen { get; private set; }

        string Read()
        {
            StringBuilder screen = new StringBuilder();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && line.Length > 0)
                screen.AppendLine(line);
            return screen.ToString();
        }

        /// <summary>
        /// Types the commands at once, without waiting for a screen between them.
        /// </summary>
        public string Type(params string[] commands)
        {
            foreach (string command in commands)
                process.StandardInput.WriteLine(command);
            foreach (string command in commands)
                Screen = Read();
            return Screen;
        }

        /// <summary>
        /// Shows the screen again until it holds the text: work on a worker ends in its own time.
        /// </summary>
        public string WaitFor(string text)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Screen.Contains(text) && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(50);
                Type("show");
            }
            Assert.True(Screen.Contains(text), "Not found: " + text + "\n" + Screen);
            return Screen;
        }

        public bool HasExited
        {
            get { return process.WaitForExit(10000); }
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// A phone file system and an isolated store made for one test.
    /// </summary>
    sealed class TestPhone : IDisposable
    {
        public readonly string Root = Directory.CreateTempSubdirectory("phone").FullName;
        public readonly string Home = Directory.CreateTempSubdirectory("home").FullName;

        public long Add(string path, int size, bool readOnly = false)
        {
            string file = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, new byte[size]);
            if (readOnly)
                File.SetAttributes(file, FileAttributes.ReadOnly);
            return size;
        }

        public long Add(string path, string text)
        {
            Add(path, 0);
            File.WriteAllText(Path.Combine(Root, path), text);
            return new FileInfo(Path.Combine(Root, path)).Length;
        }

        public void AddMany(string folder, int count)
        {
            for (int i = 0; i < count; i++)
                Add(Path.Combine(folder, "f" + i), 1);
        }

        public PhoneRun Start()
        {
            return new PhoneRun(Root, Home);
        }

        /// <summary>
        /// Scans from MainPage and returns on MainPage when the scan has ended.
        /// </summary>
        public static void Scan(PhoneRun run)
        {
            run.Type("tap GridButtonScan");
            run.Type("tap buttonScanNow");
            run.WaitFor("最后扫描点");
            run.Type("back");
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
            Directory.Delete(Home, true);
        }
    }
}
