/*
 * Coordinates zipping a folder with the same slot-polling loop as the other coordinators. Execute
 * starts a ZipThreadSingle, replaces it when it reports NoJob, IOError or Finish, and loops until
 * the job's DownloadSize equals the computed folder size or the worker reports IOError. The State
 * setter also forces the shared Percent to 100 on Finish, so readers see completion whether the
 * worker or the coordinator sets it.
 */
using System;
using System.IO;

namespace WebDownload
{
    public class MultiThreadZip : Runnable
    {
        /// <summary>
        /// Grows by one for each started worker and is never decremented here. With
        /// SupportMultiThread false, only the first CreateZipThread call starts a worker.
        /// </summary>
        public int ActiveThread { get; private set; }
        public int ThreadNumber { get; private set; }
        ZipingFolder zipingFolder;
        ZipThreadSingle[] multiThreads;

        ZipState _state;
        public ZipState State
        {
            get { return _state; }

            // Setting Finish pushes Percent to 100 on the shared job, while other states leave
            // Percent alone. Because only Finish touches zipingFolder, the Waiting assignment in
            // the constructor does not read it.
            set
            {
                _state = value;
                if (value == ZipState.Finish)
                {
                    zipingFolder.Percent = 100;
                }
            }
        }
        public long DownloadSize { get { return zipingFolder.DownloadSize; } }
        public long FileSize { get { return zipingFolder.Size; } }
        DateTime startTime;
        public DateTime StartTime { get { return startTime; } }
        int startTickCount;
        int speed;
        public int Speed { get { return speed; } }
        public int Percent { get { return zipingFolder.Percent; } }// 1-100
        public string FileName { get { return zipingFolder.ProgramName; } }
        public string WebSource { get { return ""; } }
        // 最終の ファイルの場所
        public string FullPath { get { return zipingFolder.LocalFolderZiped; } }

        internal override void Execute()
        {
            startTime = DateTime.Now;
            // Each change goes through the setter, so the Finish assignment after the loop is what
            // brings Percent to 100 if the worker has not.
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
                        // A replaced worker gets a null slot after the first one, because
                        // CreateZipThread refuses to start a second worker.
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
                // With one worker, an IOError report makes IOError and ActiveThread both 1 and
                // ends the loop with IOError. The worker's success path sets DownloadSize to Size,
                // which is what satisfies IsZipFinish.
                if (IOError == ActiveThread)
                {
                    State = ZipState.IOError;
                    break;
                }
            } while (!zipingFolder.IsZipFinish);
            // An IOError break keeps its state; only completion is turned into Finish.
            if (State == ZipState.Ziping)
            {
                State = ZipState.Finish;
            }
            // A worker still in its slot is aborted, and its abort handler marks it Finish.
            for (int i = 0; i < ThreadNumber; i++)
            {
                if (multiThreads[i] != null)
                {
                    multiThreads[i].Abort();
                }
            }
        }

        private ZipThreadSingle CreateZipThread()
        {
            if ((ActiveThread > 0) && (!zipingFolder.SupportMultiThread))
            {
                return null;
            }
            ActiveThread++;
            ZipThreadSingle newThread = new ZipThreadSingle(this.zipingFolder);
            newThread.Start();
            return newThread;
        }

        /// <summary>
        /// threadNumber only sets the number of slots; slots beyond the first stay null because the
        /// job allows only one worker.
        /// </summary>
        public MultiThreadZip(string folder, string programExeName, string programName, int threadNumber = 1)
        {
            zipingFolder = new ZipingFolder(folder, programExeName, programName);
            multiThreads = new ZipThreadSingle[threadNumber];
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
            // method, which then refreshes it. Disabling cross-thread checks lets that thread
            // update the list.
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
                // Rebuilds the list every 100 ms while the window stays visible; any exception
                // ends the refresh without a message.
                do
                {
                    l.Visible = false;
                    var its = l.Items;
                    its.Clear();

                    its.Add("File: " + zipingFolder.LocalFolderZiped);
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
                                its.Add("[" + i + "]" + "   size:" + th.downloadLength + " " + th.State);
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
