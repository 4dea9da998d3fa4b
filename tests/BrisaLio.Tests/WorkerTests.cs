/*
 * Drives FileDownloadWorker and UpdateProcessWorker through their public start methods and waits
 * on the events they raise, each wait bounded by Wait.Bound. The download test fetches from a
 * TestServer with and without Content-Length. The update tests build a program folder and an
 * update zip in the test's Root. The last test checks that each start method reports an error when
 * no program is set.
 */
using System.IO;
using System.Threading;
using BrisaLio.Model;
using BrisaLio.VM;
using Xunit;

namespace BrisaLio.Tests
{
    /// <summary>The controls' workers, driven as FileDownloadControl and UpdateProcessControl drive them.</summary>
    public class WorkerTests : FolderTest
    {
        /// <summary>
        /// Runs once with and once without Content-Length, so the worker must finish even when the
        /// size is not known up front.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FileDownloadWorker_DownloadsTheProgramsZip(bool serverSendsLength)
        {
            byte[] content = RandomBytes(200000);
            using (TestServer server = new TestServer(content, serverSendsLength))
            {
                string path = Path.Combine(Root, "Prog.zip");
                FileDownloadWorker worker = new FileDownloadWorker();
                worker.LocalUpdateProgram = new UpdatedProgram { ProgramURLPath = server.Url, ProgramDownloadedPath = path };
                ManualResetEventSlim downloaded = new ManualResetEventSlim();
                // The event sets a ManualResetEventSlim, which the test waits on for at most 60 s.
                worker.DownLoadSuccesEvent += (sender, e) => downloaded.Set();

                worker.DownloadStart();

                Assert.True(downloaded.Wait(Wait.Bound));
                Assert.Equal(content, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void UpdateProcessWorker_BacksUpThenAppliesTheUpdate()
        {
            string folder = NewProgramFolder();
            UpdatedProgram program = new UpdatedProgram { ProgramName = "Prog", ProgramExeName = "Prog.exe" };
            program.ProgramDownloadedPath = NewUpdateZip("Prog.exe", "data.txt");
            // One target folder, Root/Prog; its backup zip is expected in Root.
            program.ProgramPaths.Add(new ProgramPath { FolderPath = folder });
            UpdateProcessWorker worker = new UpdateProcessWorker { LocalUpdateProgram = program };
            ManualResetEventSlim backedUp = new ManualResetEventSlim();
            ManualResetEventSlim unZipped = new ManualResetEventSlim();
            bool succesShown = false;
            // OR-ing keeps the flag set once any IsSuccesVisibility notification has arrived,
            // whatever other properties change after it.
            worker.PropertyChanged += (sender, e) => succesShown |= e.PropertyName == "IsSuccesVisibility";
            worker.BackUpZipSucces += (sender, e) => backedUp.Set();
            worker.UnZipSucces += (sender, e) => unZipped.Set();

            worker.StartBackUpWorker();
            Assert.True(backedUp.Wait(Wait.Bound));
            // The pattern skips the update zip Prog.zip, which is also in Root, and matches only
            // the backup named with the folder and version.
            Assert.Single(Directory.GetFiles(Root, "*_Prog(1.0.0.0)_*.zip"));
            Assert.True(succesShown);

            // Runs after the backup has finished, so the backup holds the old files.
            worker.StartUnZipWorker();
            Assert.True(unZipped.Wait(Wait.Bound));
            Assert.Equal("new data.txt", File.ReadAllText(Path.Combine(folder, "data.txt")));
        }

        [Fact]
        public void UpdateProcessWorker_WhenTheUpdateFails_RaisesErrorEvent()
        {
            UpdatedProgram program = new UpdatedProgram { ProgramName = "Prog", ProgramExeName = "Prog.exe" };
            program.ProgramDownloadedPath = Path.Combine(Root, "Prog.zip");
            // The file is not a zip, so the unzip fails; no backup is run first.
            File.WriteAllText(program.ProgramDownloadedPath, "not a zip");
            program.ProgramPaths.Add(new ProgramPath { FolderPath = NewProgramFolder() });
            UpdateProcessWorker worker = new UpdateProcessWorker { LocalUpdateProgram = program };
            ManualResetEventSlim failed = new ManualResetEventSlim();
            worker.ErrorEvent += (sender, e) => failed.Set();

            worker.StartUnZipWorker();

            Assert.True(failed.Wait(Wait.Bound));
        }

        [Fact]
        public void Workers_WithoutAProgram_RaiseErrorEvent()
        {
            int errors = 0;
            FileDownloadWorker download = new FileDownloadWorker();
            download.ErrorEvent += (sender, e) => errors++;
            UpdateProcessWorker update = new UpdateProcessWorker();
            update.ErrorEvent += (sender, e) => errors++;

            download.DownloadStart();
            update.StartBackUpWorker();
            update.StartUnZipWorker();

            // Checked straight after the calls, so each of the three starts is expected to raise
            // ErrorEvent before returning.
            Assert.Equal(3, errors);
        }
    }
}
