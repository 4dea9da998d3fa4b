using System;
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
        static readonly TimeSpan Bound = TimeSpan.FromSeconds(60);

        [Fact]
        public void FileDownloadWorker_DownloadsTheProgramsZip()
        {
            byte[] content = RandomBytes(200000);
            using (TestServer server = new TestServer(content))
            {
                string path = Path.Combine(Root, "Prog.zip");
                FileDownloadWorker worker = new FileDownloadWorker();
                worker.LocalUpdateProgram = new UpdatedProgram { ProgramURLPath = server.Url, ProgramDownloadedPath = path };
                ManualResetEventSlim downloaded = new ManualResetEventSlim();
                worker.DownLoadSuccesEvent += (sender, e) => downloaded.Set();

                worker.DownloadStart();

                Assert.True(downloaded.Wait(Bound));
                Assert.Equal(content, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void FileDownloadWorker_WithoutAProgram_RaisesErrorEvent()
        {
            FileDownloadWorker worker = new FileDownloadWorker();
            bool error = false;
            worker.ErrorEvent += (sender, e) => error = true;

            worker.DownloadStart();

            Assert.True(error);
        }
    }
}
