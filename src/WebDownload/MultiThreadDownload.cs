/*
 * Coordinates a download on its own thread. Execute sizes the file, then keeps a fixed array of
 * worker slots filled, polling each worker's State in a loop until the block list covers the whole
 * file; at the end it aborts the remaining workers and closes the file. Workers that finished, ran
 * out of work or hit an IO error are replaced, while workers reporting a server error are kept and
 * counted. The loop stops early when every active worker reports an IO error, or every one reports
 * a server error. Pause aborts everything, and Resume starts a fresh coordinator thread.
 */
using System;
using System.IO;

namespace WebDownload
{
    /// <summary>
    /// 多线程下载类
    /// </summary>
    public class MultiThreadDownload : Runnable
    {
        /// <summary>
        /// Incremented by CreateDownloadThread, and decremented whenever a slot's worker is
        /// replaced or cleared by Pause.
        /// </summary>
        public int ActiveThread { get; private set; }
        public int ThreadNumber { get; private set; }
        DownloadFile downloadFile;
        DownloadThreadSingle[] multiThreads;
        public DownloadState State { get; set; }
        public long DownloadSize { get { return downloadFile.DownBlocks.DownSize; } }
        public long FileSize { get { return downloadFile.Size; } }
        DateTime startTime;
        public DateTime StartTime { get { return startTime; } }
        int startTickCount;
        int speed;
        public int Speed { get { return speed; } }
        public int Percent { get { return downloadFile.DownBlocks.Percent; } }// 1-100
        public string FileName { get { return System.IO.Path.GetFileName(downloadFile.LocalAddr); } }
        public string WebSource { get { return downloadFile.RemoteAddr; } }
        public string Directory { get { return System.IO.Path.GetDirectoryName(downloadFile.LocalAddr); } }
        // 最終の ファイルの場所
        public string FullPath { get { return downloadFile.LocalAddr; } }

        internal override void Execute()
        {

            // InitFile runs on every start, including after Resume, so the file and the block list
            // are created again each time.
            downloadFile.InitFile();
            // Only the first start checks the size and records the start time; after a pause State
            // is Pause and this block is skipped. A Size below 1 covers a failed probe, a
            // non-success status and an unknown ContentLength of -1.
            if ((State == DownloadState.Waiting))
            {
                if (downloadFile.Size < 1)
                {
                    State = DownloadState.NoJob;
                    return;
                }
                startTime = DateTime.Now;

            }
            State = DownloadState.Downloading;
            do
            {
                int serverError = 0;
                int IOError = 0;
                int NoJob = 0;
                for (int i = 0; i < ThreadNumber; i++)
                {

                    // Empty slots come from the first pass, from Pause, or from
                    // CreateDownloadThread returning null; each pass tries to fill them.
                    if (multiThreads[i] == null)
                    {
                        multiThreads[i] = CreateDownloadThread();
                    }
                    else
                    {
                        switch (multiThreads[i].State)
                        {
                            // Replacing a worker first decrements ActiveThread, and
                            // CreateDownloadThread increments it again, so the count follows the
                            // number of started workers.
                            case DownloadState.NoJob:
                                NoJob++;
                                ActiveThread--;
                                multiThreads[i] = CreateDownloadThread();
                                break;
                            case DownloadState.IOError:
                                IOError++;
                                ActiveThread--;
                                multiThreads[i] = CreateDownloadThread();
                                break;
                            // The worker stays in its slot, so it is counted again on every pass
                            // until the loop ends.
                            case DownloadState.RequestingServerError:
                                serverError++;
                                break;
                            case DownloadState.Finish:
                                ActiveThread--;
                                multiThreads[i] = CreateDownloadThread();
                                break;
                            // Any other state means the worker is still busy; continue only moves
                            // on to the next slot.
                            default:
                                {
                                    continue;

                                }

                        }

                    }


                }
                // Example with 5 slots: all 5 workers report IOError in one pass and are replaced,
                // so ActiveThread goes 5 to 0 and back to 5. IOError is then 5, so the download
                // stops with IOError, and the new workers are aborted below.
                if (IOError == ActiveThread)
                {
                    State = DownloadState.IOError;
                    break;
                }
                // With 5 workers all left in RequestingServerError, serverError reaches 5 and the
                // download stops.
                if (serverError == ActiveThread)
                {
                    State = DownloadState.RequestingServerError;
                    break;
                }
                CalcSpeed();
            } while (!downloadFile.IsDownloadFinish);
            // Only a run that left the loop on completion is marked Finish; an early break keeps
            // its error state.
            if (State == DownloadState.Downloading)
            {
                State = DownloadState.Finish;
            }
            // Aborting makes each remaining worker run DownloadFinish and hand back its block.
            for (int i = 0; i < ThreadNumber; i++)
            {
                if (multiThreads[i] != null)
                {
                    multiThreads[i].Abort();
                }
            }
            downloadFile.Close();
        }

        private DownloadThreadSingle CreateDownloadThread()
        {
            // When the download is marked as single-worker, only one worker may exist. Null here
            // leaves the slot empty for the next pass.
            if ((ActiveThread > 0) && (!downloadFile.SupportMultiThread))
            {
                return null;
            }
            ActiveThread++;
            DownloadThreadSingle newThread = new DownloadThreadSingle(this.downloadFile);
            newThread.Start();
            return newThread;
        }

        /// <summary>
        /// threadNumber sets the slot count. The tick count taken here is the base of the speed
        /// figure, so time before Start counts toward it.
        /// </summary>
        public MultiThreadDownload(string serverAddr, string localAddr, int threadNumber = 5)
        {
            CheckParameters(serverAddr, localAddr);
            downloadFile = new DownloadFile(serverAddr, localAddr);
            multiThreads = new DownloadThreadSingle[threadNumber];
            ThreadNumber = threadNumber;
            ActiveThread = 0;
            State = DownloadState.Waiting;
            startTickCount = System.Environment.TickCount;

        }
        public void Pause()
        {
            // Only a running download can pause. State is set before aborting so that Resume sees
            // Pause.
            if (State != DownloadState.Downloading)
            {
                return;
            }
            State = DownloadState.Pause;
            // The coordinator is aborted before the workers, so it stops polling and cannot refill
            // slots that are being cleared.
            this.Abort();
            for (int i = 0; i<ThreadNumber; i++)
            {
                
                if (multiThreads[i] != null)
                {
                    multiThreads[i].Pause();
                    multiThreads[i] = null;
                    ActiveThread--;
                }
            }
            downloadFile.Close();
        }
        public void Resume()
        {
            if (State != DownloadState.Pause)
            {
                return;
            }
            // A Thread can start only once, so Resume needs a fresh thread bound to Execute, which
            // reruns InitFile and fills the slots.
            NewThread().Start();
        }
        private void CalcSpeed()
        {
            // Bytes per second since construction: for example, 2,000,000 bytes after 4,000 ms
            // gives 2,000,000 × 1000 / 4000 = 500,000.
            int elapsed = System.Environment.TickCount - startTickCount;
            if ((downloadFile.Size > 0) && (elapsed > 0))
            {
                speed = (int)((downloadFile.DownBlocks.DownSize) * 1000
                / (elapsed));
            }
        }

        private System.Windows.Forms.Form f;
        private System.Windows.Forms.ListBox l;

        //for debug
        private void debugDisplay()
        {
            // The first call builds the window on the calling thread and starts a second thread
            // running this same method, which then takes the refresh branch. Turning off
            // cross-thread checks lets that thread update the list.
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
                // Rebuilds the whole list every 100 ms while the window is visible, hiding it
                // during the rebuild. Any exception ends the refresh without a message.
                do
                {
                    l.Visible = false;
                    var its = l.Items;
                    its.Clear();

                    its.Add("File: " + downloadFile.LocalAddr);
                    its.Add("Source: " + downloadFile.RemoteAddr);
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
                                its.Add("[" + i + "]" + "  block:" + th.jobBlock + "  size:" + th.downloadLength + " " + th.State);
                            }
                        }
                    }
                    its.Add("---------Block-----------");
                    // The block list is read by index under its own lock, while workers may be
                    // changing it.
                    lock (downloadFile.DownBlocks.downBlockList)//Lock
                    {
                        for (int i = 0; i < downloadFile.DownBlocks.downBlockList.Count; i++)
                        {
                            WebDownload.DownBlockModules.DownBlock db = downloadFile.DownBlocks.downBlockList.Values[i];
                            its.Add("[" + i + "]" + db);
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
        /// <summary>
        /// Validates by construction: a malformed URI raises UriFormatException, and an invalid
        /// path makes GetFullPath throw. Both are rethrown as ArgumentException with the cause kept
        /// as the inner exception.
        /// </summary>
        private void CheckParameters(string webSource, string localSavePath)
        {
            try
            {
                new Uri(webSource);
            }
            catch (UriFormatException ufe)
            {
                throw new ArgumentException("webSource Error", ufe);
            }
            try
            {
                Path.GetFullPath(localSavePath);
            }
            catch (Exception ae)
            {
                throw new ArgumentException("localSavePath Error", ae);
            }
        }


    }
}
