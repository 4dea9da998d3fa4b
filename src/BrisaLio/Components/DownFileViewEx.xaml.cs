/*
 * Binds a DownfileView row to one running job (a download, a zip or an unzip) and keeps the row
 * current by polling. Each constructor stores exactly one worker and starts a DispatcherTimer
 * whose tick calls Refresh. Refresh copies the worker's name, sizes, speed and percent into the
 * base row and maps the worker's state onto a view state. When the worker reaches a finished or
 * error state, Refresh stops the timer and raises Finished or ProcessError. Those events therefore
 * fire on the dispatcher thread that created the row.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace FastDown.Components
{
    /// <summary>
    /// Receives the name or path that StopRefresh chooses according to which worker the row
    /// watches.
    /// </summary>
    public delegate void FinishEventHandler(string FileName);
    /// <summary>
    /// Receives the value that ErroRefresh takes from the log helper, not text from the worker.
    /// </summary>
    public delegate void ErrorEventHandler(string ErrorString);

    public class DownFileViewEx : DownfileView
    {
        /// <summary>
        /// Drives polling; ticks run on the dispatcher of the creating thread, so Refresh can write
        /// to the base row's controls directly.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        public event FinishEventHandler Finished;
        public event ErrorEventHandler ProcessError;
        public WebDownload.MultiThreadDownload Download { get; private set; }
        public WebDownload.MultiThreadZip Zip { get; private set; }
        public WebDownload.MultiThreadUnZip UnZip { get; private set; }

        /// <summary>
        /// Download rows poll every 50 ms, while zip and unzip rows use 250 ms. Each constructor
        /// leaves the other two worker properties null, and Refresh tests them in the order
        /// Download, Zip, UnZip.
        /// </summary>
        public DownFileViewEx(WebDownload.MultiThreadDownload download)
        {
            Download = download;
            Zip = null;
            UnZip = null;
            dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
            dispatcherTimer.Tick += new EventHandler(dispactherTimer_Tick);
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(50);
            dispatcherTimer.Start();
        }

        public DownFileViewEx(WebDownload.MultiThreadZip zip)
        {
            Download = null;
            Zip = zip;
            UnZip = null;
            dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
            dispatcherTimer.Tick += new EventHandler(dispactherTimer_Tick);
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(250);
            dispatcherTimer.Start();
        }

        public DownFileViewEx(WebDownload.MultiThreadUnZip unzip)
        {
            Download = null;
            Zip = null;
            UnZip = unzip;
            dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
            dispatcherTimer.Tick += new EventHandler(dispactherTimer_Tick);
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(250);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Stops the timer on finalization; during normal use, polling ends through StopRefresh or
        /// ErroRefresh.
        /// </summary>
        ~DownFileViewEx()
        {
            dispatcherTimer.Stop();
        }

        /// <summary>
        /// Can also be called directly, and does nothing when no worker is set.
        /// </summary>
        public void Refresh()
        {
            if (Download != null)
            {
                base._FileName = Download.FileName;
                base._SavePath = Download.Directory;
                base._WebSource = Download.WebSource;

                base._CurrentSize = Download.DownloadSize;
                base._MaxSize = Download.FileSize;
                base._Speed = Download.Speed;
                base._Percent = Download.Percent;

                // Waiting is shown as Downloading, and the three failure states all show Error and
                // end polling. Any state not listed still updates the numbers but leaves the image
                // unchanged.
                switch (Download.State)
                {
                    case WebDownload.DownloadState.Waiting:
                    case WebDownload.DownloadState.Downloading:
                        base._State = DownFileViewState.Downloading;
                        break;
                    case WebDownload.DownloadState.Pause:
                        base._State = DownFileViewState.Pause;
                        break;
                    case WebDownload.DownloadState.Finish:
                        base._State = DownFileViewState.Finish;
                        StopRefresh();
                        break;
                    case WebDownload.DownloadState.NoJob:
                    case WebDownload.DownloadState.IOError:
                    case WebDownload.DownloadState.RequestingServerError:
                        base._State = DownFileViewState.Error;
                        ErroRefresh();
                        break;
                }
            }
            else if (Zip != null)
            {
                // Zip rows show the archive name with its full path in parentheses and leave the
                // save path empty.
                base._FileName = Zip.FileName + " (" + Zip.FullPath + ")";
                base._SavePath = "";
                base._WebSource = Zip.WebSource;

                base._CurrentSize = Zip.DownloadSize;
                base._MaxSize = Zip.FileSize;
                base._Speed = Zip.Speed;
                // A double-click on the progress bar forces the zip worker into Finish before its
                // state is read, so this same tick shows ZipingFinish, stops polling and raises
                // Finished.
                if (_UserPressButtonFinis)
                {
                    Zip.State = WebDownload.ZipState.Finish;
                }

                base._Percent = Zip.Percent;

                switch (Zip.State)
                {
                    case WebDownload.ZipState.Waiting:
                    case WebDownload.ZipState.Ziping:
                        base._State = DownFileViewState.Ziping;
                        break;

                    case WebDownload.ZipState.Finish:
                        base._State = DownFileViewState.ZipingFinish;
                        StopRefresh();
                        break;
                    case WebDownload.ZipState.IOError:
                        base._State = DownFileViewState.Error;
                        ErroRefresh();
                        break;

                }
            }
            else if(UnZip!=null)
            {
                base._FileName = UnZip.FileName;
                base._SavePath = "";
                base._WebSource = UnZip.WebSource;

                base._CurrentSize = UnZip.DownloadSize;
                base._MaxSize = UnZip.FileSize;
                base._Speed = UnZip.Speed;

                base._Percent = UnZip.Percent;

                // Unzip jobs report through the same ZipState values and reuse the zip images, so
                // an unzip row shows Ziping and ZipingFinish; the double-click flag is not checked
                // here.
                switch (UnZip.State)
                {
                    case WebDownload.ZipState.Waiting:
                    case WebDownload.ZipState.Ziping:
                        base._State = DownFileViewState.Ziping;
                        break;

                    case WebDownload.ZipState.Finish:
                        base._State = DownFileViewState.ZipingFinish;
                        StopRefresh();
                        break;
                    case WebDownload.ZipState.IOError:
                        base._State = DownFileViewState.Error;
                        ErroRefresh();
                        break;
 
                }
            }
            
        }


        private void dispactherTimer_Tick(object o, EventArgs e)
        {
            Refresh();
        }
        /// <summary>
        /// Stops the timer before raising Finished so that no later tick runs Refresh again; with
        /// no subscriber it returns after stopping. The argument is the download's file name, the
        /// zip's full path, or the unzip's ToFolder.
        /// </summary>
        public void StopRefresh()
        {
            dispatcherTimer.Stop();
            if (Finished == null) return;
            if (Download != null)
                Finished(Download.FileName);
            else if(Zip!=null)
                Finished(Zip.FullPath);
            else if(UnZip!=null)
                Finished(UnZip.ToFolder);
        }
        /// <summary>
        /// Stops polling, then raises ProcessError with GetCurrentLogFile taken from a new
        /// CreateLogFile instance rather than any message from the worker.
        /// </summary>
        public void ErroRefresh()
        {
            dispatcherTimer.Stop();
            if (ProcessError == null) return;

            ProcessError(new DolphinLogs.CreateLogFile().GetCurrentLogFile);
        }
    }
}
