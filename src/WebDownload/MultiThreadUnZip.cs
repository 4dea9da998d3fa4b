/*
 * Coordinates an unzip job with the same slot-polling loop as the download coordinator, but with
 * exactly one slot and no speed calculation. Execute starts a worker, replaces it when it reports
 * NoJob, IOError or Finish, and loops until the job's DownloadSize reaches the archive size or the
 * worker reports IOError. Any remaining worker is aborted at the end. The progress properties read
 * straight from the shared UnZipFileToFolder.
 */
using System;
using System.IO;

namespace WebDownload
{
    public class MultiThreadUnZip : Runnable
    {
        /// <summary>
        /// Only ever incremented in this class. Because the job does not allow several workers,
        /// CreateZipThread starts a worker only while this is 0.
        /// </summary>
        public int ActiveThread { get; private set; }
        public int ThreadNumber { get; private set; }
        UnZipFileToFolder unZipFile;
        UnZipThreadSingle[] multiThreads;

        public ZipState State { get; set; }
        public long DownloadSize { get { return unZipFile.DownloadSize; } }
        public long FileSize { get { return unZipFile.Size; } }
        DateTime startTime;
        public DateTime StartTime { get { return startTime; } }
        int startTickCount;
        int speed;
        public int Speed { get { return speed; } }
        public int Percent { get { return unZipFile.Percent; } }// 1-100
        public string FileName { get { return unZipFile.ProgramName; } }
        public string ToFolder { get { return unZipFile.ToFolder; } }
        public string FromZipFilePath { get { return unZipFile.FromZipFilePath; } }
        public string WebSource { get { return ""; } }
        internal override void Execute()
        {
            // The start time is taken when the thread runs, not at construction.
            startTime = DateTime.Now;
            State = ZipState.Ziping;
            do
            {
                int IOError = 0;
                int NoJob = 0;
                for (int i = 0; i < ThreadNumber; i++)
                {

                    if (multiThreads[i] == null)
                    {
                        multiThreads[i] = CreateZipThread();
                    }
                    else
                    {
                        // A finished or failed worker is handed to CreateZipThread for
                        // replacement, which returns null once ActiveThread is above 0. After the
                        // first worker, the slot therefore holds null, and later passes call
                        // CreateZipThread again without starting another worker.
                        switch (multiThreads[i].State)
                        {
                            case ZipState.NoJob:
                                NoJob++;
                                multiThreads[i] = CreateZipThread();
                                break;
                            case ZipState.IOError:
                                IOError++;
                                multiThreads[i] = CreateZipThread();
                                break;
                            case ZipState.Finish:
                                multiThreads[i] = CreateZipThread();
                                break;
                            default:
                                {
                                    continue;

                                }

                        }

                    }


                }
                // Example: the one worker reports IOError, so IOError is 1 and ActiveThread is 1,
                // and the job stops with IOError.
                if (IOError == ActiveThread)
                {
                    State = ZipState.IOError;
                    break;
                }
            } while (!unZipFile.IsZipFinish);
            // Only a loop that ended on completion is marked Finish; the IOError break keeps its
            // state.
            if (State == ZipState.Ziping)
            {
                State = ZipState.Finish;
            }
            // Slots may hold null by now, and the check skips them.
            for (int i = 0; i < ThreadNumber; i++)
            {
                if (multiThreads[i] != null)
                {
                    multiThreads[i].Abort();
                }
            }
        }

        private UnZipThreadSingle CreateZipThread()
        {
            if ((ActiveThread > 0) && (!unZipFile.SupportMultiThread))
            {
                return null;
            }
            ActiveThread++;
            UnZipThreadSingle newThread = new UnZipThreadSingle(this.unZipFile);
            newThread.Start();
            return newThread;
        }

        public MultiThreadUnZip(string zipFile, string programPath, string programExeName, string programName)
        {
            // The slot count is fixed at 1, whatever the caller passes.
            int threadNumber = 1;
            unZipFile = new UnZipFileToFolder(zipFile, programPath, programExeName, programName);
            multiThreads = new UnZipThreadSingle[threadNumber];
            ThreadNumber = threadNumber;
            ActiveThread = 0;
            State = ZipState.Waiting;
            startTickCount = System.Environment.TickCount;
        }

        private System.Windows.Forms.Form f;
        private System.Windows.Forms.ListBox l;

        //for debug
        private void debugDisplay()
        {
            // The first call builds the window and starts a second thread running this same
            // method, which then takes the refresh branch. Disabling cross-thread checks lets that
            // thread touch the list.
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
            if (f == null)
            {
                f = new System.Windows.Forms.Form();
                f.Height = 600;
                f.Width = 800;
                l = new System.Windows.Forms.ListBox();
                l.Dock = System.Windows.Forms.DockStyle.Fill;

                f.Controls.Add(l);
                f.Show();
                for (int i = 0; i < 99; i++)
                {
                    l.Items.Add("");
                }
                new System.Threading.Thread(debugDisplay).Start();
                return;
            }
            try
            {
                // Rebuilds the list every 100 ms while the window is visible; any exception ends
                // the refresh without a message.
                do
                {
                    l.Visible = false;
                    var its = l.Items;
                    its.Clear();

                    its.Add("File: " + unZipFile.FromZipFilePath);
                    its.Add("Source: ");
                    its.Add("Size: " + FileSize);
                    its.Add("Downloaded: " + DownloadSize);
                    its.Add("Thread: " + ThreadNumber);
                    its.Add("State: " + State.ToString());
                    its.Add("---------Thread-----------");
                    for (int i = 0; i < ThreadNumber; i++)
                    {
                        var th = multiThreads[i];
                        if (th == null)
                        {
                            its.Add("[" + i + "] null");
                        }
                        else
                        {
                            {
                                // Only each worker's State is shown here, after the size label.
                                its.Add("[" + i + "]" + "   size: "  + th.State);
                            }
                        }
                    }
                    its.Add("--------------------------");
                    l.Visible = true;
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                while (f.Visible);
            }
            catch
            {
            }
        }



    }
}
