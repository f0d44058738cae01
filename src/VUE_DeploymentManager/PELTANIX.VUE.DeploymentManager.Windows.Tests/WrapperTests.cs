/*
 * Runs the built wrapper executable under mono against a fresh temporary app folder, then checks
 * which files land in that folder and what the launched main program printed. Each test lays out a
 * release under Releases, as a zip or an extracted HDM_EXE folder, before calling Run. The wrapper
 * and main executable paths come from this assembly's own output directory, so they follow its
 * build configuration.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace PELTANIX.VUE.DeploymentManager.Windows.Tests
{
    public class WrapperTests
    {
        const string MainExe = "PELTANIX.VUE.DeploymentManager.Windows.Main.exe";
        /// <summary>
        /// Takes the folder above the base directory, so a base directory ending in
        /// bin/Debug/&lt;framework&gt; yields Debug.
        /// </summary>
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        /// <summary>
        /// Four levels up from the base directory: framework, configuration, bin, then the test
        /// project, leaving the src folder.
        /// </summary>
        static readonly string Src = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
        static readonly string Wrapper = Path.Combine(Src, "PELTANIX.VUE.DeploymentManager.Windows", "bin", Configuration, "net48", "PELTANIX.VUE.DeploymentManager.Windows.exe");
        static readonly string StandIn = Path.Combine(Src, "..", "..", "stubs", "PELTANIX.VUE.DeploymentManager.Windows.Main", "bin", Configuration, "net48", MainExe);

        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        static string Run(string app)
        {
            // The working directory is the app folder the wrapper acts on, and standard output is
            // redirected so the main program's message can be asserted.
            var start = new ProcessStartInfo("mono") { WorkingDirectory = app, RedirectStandardOutput = true };
            start.ArgumentList.Add(Wrapper);
            using var process = Process.Start(start);
            Assert.True(process.WaitForExit(60000));
            Assert.Equal(0, process.ExitCode);
            return process.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void ZipReleaseIsExtractedCopiedAndMainStarted()
        {
            string app = NewFolder(), release = Path.Combine(NewFolder(), "HDM_EXE");
            Write(Path.Combine(release, "data", "settings.txt"), "new");
            File.Copy(StandIn, Path.Combine(release, MainExe));
            Directory.CreateDirectory(Path.Combine(app, "Releases"));
            // Passing true keeps HDM_EXE as the first segment of every entry, matching the
            // extracted layout.
            ZipFile.CreateFromDirectory(release, Path.Combine(app, "Releases", "HDM_EXE.zip"), CompressionLevel.Fastest, true);

            string output = Run(app);

            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "data", "settings.txt")));
            // The printed current directory shows that main ran with the app folder as its working
            // directory.
            Assert.Contains("Main started in " + app, output);
        }

        [Fact]
        public void ExtractedReleaseOverwritesOlderFilesAndMainStarted()
        {
            string app = NewFolder(), release = Path.Combine(app, "Releases", "HDM_EXE");
            Write(Path.Combine(app, "settings.txt"), "old");
            Write(Path.Combine(release, "settings.txt"), "new");
            File.Copy(StandIn, Path.Combine(release, MainExe));

            string output = Run(app);

            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "settings.txt")));
            Assert.Contains("Main started in " + app, output);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NoReleaseCopiesNothingAndStartsNothing(bool emptyReleasesFolder)
        {
            string app = NewFolder();
            File.Copy(StandIn, Path.Combine(app, MainExe));
            if (emptyReleasesFolder)
                Directory.CreateDirectory(Path.Combine(app, "Releases"));

            Assert.Equal("", Run(app));
            // Only the copied main executable exists, so nothing was extracted or copied.
            Assert.Single(Directory.GetFiles(app, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void ReleaseWithoutMainIsCopiedAndNothingStarted()
        {
            string app = NewFolder();
            Write(Path.Combine(app, "Releases", "HDM_EXE", "data", "settings.txt"), "new");

            // With no main executable in the release, the files are still copied but nothing
            // prints.
            Assert.Equal("", Run(app));
            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "data", "settings.txt")));
        }
    }
}
