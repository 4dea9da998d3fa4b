/*
 * Runs the download, backup and update jobs end to end against real files and a local TestServer,
 * each test in its own temporary Root from FolderTest. Each test creates a job through the
 * DownloadManager or ZipManager singleton and polls its State with Wait.ForEnd until it leaves the
 * running states. It then asserts on the final state and on what landed on disk or in the log
 * files in the working folder. Those logs build up across tests, so the checks either search for
 * text tied to this test's unique Root or read only what was appended during the test.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BrisaLio.Managers;
using WebDownload;
using Xunit;

namespace BrisaLio.Tests
{
    /// <summary>The three jobs of MainWindow, started through the managers as MainWindow starts them.</summary>
    public class EngineTests : FolderTest
    {
        [Fact]
        public void Download_WritesTheServedFile()
        {
            // RandomBytes seeds Random with the count, so the served content is the same on every
            // run.
            byte[] content = RandomBytes(300000);
            using (TestServer server = new TestServer(content))
            {
                string path = Path.Combine(Root, "Prog.zip");
                MultiThreadDownload job = DownloadManager.Instance.NewDownload(server.Url, path, 5);

                // ForEnd polls every 20 ms for up to 60 s while State is Waiting or Downloading;
                // if time runs out it returns the running state and the assertion fails on it.
                Assert.Equal(DownloadState.Finish, Wait.ForEnd(() => job.State, DownloadState.Waiting, DownloadState.Downloading));
                // ReadWhenClosed retries on IOException, since the writer may still hold the file
                // open just after State turns Finish.
                Assert.Equal(content, Wait.ReadWhenClosed(path));
            }
        }

        [Fact]
        public void Download_WhenEveryWriteFails_EndsInIOError()
        {
            using (TestServer server = new TestServer(RandomBytes(300000)))
            {
                // /dev/full takes no data, as a full disk; one thread, so that every thread fails in the same pass
                MultiThreadDownload job = DownloadManager.Instance.NewDownload(server.Url, "/dev/full", 1);

                Assert.Equal(DownloadState.IOError, Wait.ForEnd(() => job.State, DownloadState.Waiting, DownloadState.Downloading));
            }
        }

        [Fact]
        public void Download_IntoAMissingFolder_EndsInNoJob()
        {
            using (TestServer server = new TestServer(RandomBytes(1000)))
            {
                // The parent folder does not exist, so the test expects NoJob rather than the
                // IOError that a failing write gives.
                MultiThreadDownload job = DownloadManager.Instance.NewDownload(server.Url, Path.Combine(Root, "missing", "Prog.zip"), 5);

                Assert.Equal(DownloadState.NoJob, Wait.ForEnd(() => job.State, DownloadState.Waiting, DownloadState.Downloading));
            }
        }

        [Fact]
        public void Download_FromAPortWhereNothingListens_EndsInNoJobAndIsLogged()
        {
            // Binding port 0 lets the OS pick a free port, and stopping at once leaves that port
            // with no listener.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The log's length before the job, so that only the text this download appends is
            // searched below.
            long logged = File.Exists("WebDownload.log") ? new FileInfo("WebDownload.log").Length : 0;

            MultiThreadDownload job = DownloadManager.Instance.NewDownload("http://127.0.0.1:" + port + "/Prog.zip", Path.Combine(Root, "Prog.zip"), 5);

            Assert.Equal(DownloadState.NoJob, Wait.ForEnd(() => job.State, DownloadState.Waiting, DownloadState.Downloading));
            // FileShare.ReadWrite lets the log be opened even while another handle has it open for
            // writing.
            using (FileStream log = new FileStream("WebDownload.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Seek(logged, SeekOrigin.Begin);
                Assert.Contains("Server response failed", new StreamReader(log).ReadToEnd());
            }
        }

        [Fact]
        public void BackUp_ZipsTheFolderBesideIt_NamedByDateFolderAndVersion()
        {
            string folder = NewProgramFolder();

            // Backs up Root/Prog; the zip is expected beside the folder, in Root.
            MultiThreadZip job = ZipManager.Instance.NewZipFolder(folder, "Prog.exe", "Prog");

            Assert.Equal(ZipState.Finish, Wait.ForEnd(() => job.State, ZipState.Waiting, ZipState.Ziping));
            string zip = Directory.GetFiles(Root, "*.zip").Single();
            Assert.Matches(@"^\d{8}_Prog\(1\.0\.0\.0\)_\d\d_\d\d_\d\d\.zip$", Path.GetFileName(zip));
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                // Entries carry the folder name as a prefix; ordinal sorting makes the check
                // independent of the order in the archive.
                Assert.Equal(new[] { "Prog/Prog.exe", "Prog/data.txt" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n, System.StringComparer.Ordinal));
            }
        }

        [Fact]
        public void Update_ReplacesTheFilesBelowTheRoot_KeepsThumbsAndStaysInsideTheFolder()
        {
            string folder = NewProgramFolder();
            File.WriteAllText(Path.Combine(folder, "Thumbs.db"), "old thumbs");
            // The zip wraps its files in Prog/; ../evil.txt would resolve to Root, outside the
            // program folder, if written as named.
            string update = NewUpdateZip("Prog.exe", "data.txt", "Thumbs.db", "../evil.txt");

            MultiThreadUnZip job = ZipManager.Instance.NewUnZipFileToFolder(update, folder, "Prog.exe", "Prog");

            Assert.Equal(ZipState.Finish, Wait.ForEnd(() => job.State, ZipState.Waiting, ZipState.Ziping));
            Assert.Equal("new Prog.exe", File.ReadAllText(Path.Combine(folder, "Prog.exe")));
            Assert.Equal("new data.txt", File.ReadAllText(Path.Combine(folder, "data.txt")));
            // The replaced exe is expected to be kept aside, named from its name and file version
            // with .old appended.
            Assert.True(File.Exists(Path.Combine(folder, "Prog1.0.0.0.old")));
            // Thumbs.db keeps its old content, and its full path must appear in DolphinLogs.log;
            // Root is unique per test, so no older log line can match.
            Assert.Equal("old thumbs", File.ReadAllText(Path.Combine(folder, "Thumbs.db")));
            Assert.Contains(Path.Combine(folder, "Thumbs.db"), new DolphinLogs.CreateLogFile().GetCurrentLogFile);
            Assert.False(File.Exists(Path.Combine(Root, "evil.txt")));
        }

        [Fact]
        public void Update_FromAnUnreadableZip_EndsInIOErrorAndIsLogged()
        {
            string folder = NewProgramFolder();
            string update = Path.Combine(Root, "Prog.zip");
            File.WriteAllText(update, "not a zip");

            MultiThreadUnZip job = ZipManager.Instance.NewUnZipFileToFolder(update, folder, "Prog.exe", "Prog");

            Assert.Equal(ZipState.IOError, Wait.ForEnd(() => job.State, ZipState.Waiting, ZipState.Ziping));
            // The log line is expected to name the exe path followed by the job's error text.
            Assert.Contains(Path.Combine(folder, "Prog.exe") + " fileval kapcsolatos hiba", new DolphinLogs.CreateLogFile().GetCurrentLogFile);
            // The exe stays in place after the failed update.
            Assert.True(File.Exists(Path.Combine(folder, "Prog.exe")));
        }

        [Fact]
        public void BackUpAndUpdate_OfAFolderWithoutTheExe_EndInIOError()
        {
            string folder = NewProgramFolder();
            // Without Prog.exe, both jobs are expected to fail before changing anything.
            File.Delete(Path.Combine(folder, "Prog.exe"));

            MultiThreadZip backUp = ZipManager.Instance.NewZipFolder(folder, "Prog.exe", "Prog");
            Assert.Equal(ZipState.IOError, Wait.ForEnd(() => backUp.State, ZipState.Waiting, ZipState.Ziping));
            // No backup zip is left in Root.
            Assert.Empty(Directory.GetFiles(Root, "*.zip"));

            MultiThreadUnZip update = ZipManager.Instance.NewUnZipFileToFolder(NewUpdateZip("data.txt"), folder, "Prog.exe", "Prog");
            Assert.Equal(ZipState.IOError, Wait.ForEnd(() => update.State, ZipState.Waiting, ZipState.Ziping));
            // data.txt still holds "old", so the update wrote nothing.
            Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "data.txt")));
        }
    }
}
