/*
 * Downloads a program's update file from the URL held in an UpdatedProgram to its local download
 * path on a BackgroundWorker, and exposes busy state, percent progress and success/error flags as
 * bindable properties. DownloadStart checks that a program is set, starts the worker and sets
 * isBusy. DoWork first asks for the response only to learn its length, then streams the body in
 * 8192-byte chunks into the file and updates ProgresBarValue after each chunk. RunWorkerCompleted
 * sets the flags according to whether DoWork threw, raises DownLoadSuccesEvent on success, and
 * clears isBusy last.
 */
using BrisaLio.Model;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;

namespace BrisaLio.VM
{
    public class FileDownloadWorker :ViewModelBaseClass
    {
        #region EventDefinition
        /// <summary>
        /// Ez frissíti a progresbart
        /// </summary>
        private BackgroundWorker DownloadWorker;

        /// <summary>
        /// Raised only from RunWorkerCompleted after a download that threw nothing; the sender is
        /// the UpdatedProgram, not this worker.
        /// </summary>
        public event EventHandler DownLoadSuccesEvent;

        /// <summary>
        /// Carries a System.IO.ErrorEventArgs wrapping the exception; raised by DownloadStart when
        /// no program is set and from DoWork's catch on the worker thread, but not for a missing
        /// URL or path.
        /// </summary>
        public event EventHandler ErrorEvent;
        #endregion

        #region Init metodus
        /// <summary>
        /// Handlers are attached once here, so the same worker instance serves every DownloadStart
        /// call.
        /// </summary>
        public FileDownloadWorker()
        {
            //BackgroundWorker Init
            DownloadWorker = new BackgroundWorker();
            this.DownloadWorker.DoWork +=
                new DoWorkEventHandler(DownloadWorker_DoWork);
            this.DownloadWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(DownloadWorker_RunWorkerCompleted);
        }
        #endregion

        #region Objektum-dobozolt változok

        private bool _isBusy;
        private int _progressBarValue;
        private bool _isDownloadSucces;
        private bool _isDownloadError;
        private UpdatedProgram _localUpdateProgram;

        #endregion


        #region getter és setterek

        /// <summary>
        /// Ez adja, visza hogy mukodik - e a workerjünk
        /// </summary>
        public bool isBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                _isBusy = value;
                OnPropertyChanged("isBusy");
            }
        }

        /// <summary>
        /// Progressbar ertekenek visszaadasa
        /// </summary>
        public int ProgresBarValue
        {
            get
            {
                return _progressBarValue;
            }

            set
            {
                _progressBarValue = value;
                OnPropertyChanged("ProgresBarValue");
            }
        }


        /// <summary>
        /// Visszaadja, hogy sikeres - e volt a letöltés
        /// </summary>
        public bool IsDownloadSucces
        {
            get
            {
                return _isDownloadSucces;
            }

            set
            {
                _isDownloadSucces = value;
                OnPropertyChanged("IsDownloadSucces");
                // The Visibility companion is derived from the same field, so it is notified too,
                // letting bound icons refresh.
                OnPropertyChanged("IsDownloadSuccesVisibility");
            }
        }

        /// <summary>
        /// Visszafelé jelzi, hogy mi legyen a Download Icon láthatósága
        /// </summary>
        public Visibility IsDownloadSuccesVisibility
        {
            get
            {
                // A false flag maps to Hidden, which in WPF keeps the element's layout space,
                // unlike Collapsed.
                if (!_isDownloadSucces)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }

            set
            {
                // Only the backing field is written here and no change notification is raised.
                _isDownloadSucces = value == Visibility.Visible;
            }
        }


        /// <summary>
        /// Visszaadja, hogy hibás volt - e a letöltés
        /// </summary>
        public bool IsDownloadError
        {
            get
            {
                return _isDownloadError;
            }

            set
            {
                _isDownloadError = value;
                OnPropertyChanged("IsDownloadError");
                OnPropertyChanged("IsDownloadErrorVisibility");
            }
        }

        /// <summary>
        /// Visszafelé jelzi, hogy mi legyen a Download Icon láthatósága
        /// </summary>
        public Visibility IsDownloadErrorVisibility
        {
            get
            {
                if (!_isDownloadError)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }

            set
            {
                _isDownloadError = value == Visibility.Visible;
            }
        }

        public UpdatedProgram LocalUpdateProgram
        {
            get
            {
                return _localUpdateProgram;
            }

            set
            {
                _localUpdateProgram = value;
                OnPropertyChanged("LocalUpdateProgram");
            }
        }
        #endregion

        #region Metodusok

        /// <summary>
        /// Download a file from URI to path
        /// </summary>
        public void DownloadStart()
        {
            // Without a program DoWork would dereference null, so the error is reported and the
            // worker is never started; isBusy keeps its previous value.
            if (_localUpdateProgram == null)
            {
                if (ErrorEvent != null)
                    ErrorEvent(this, new System.IO.ErrorEventArgs(new Exception("A nincsen megadva program a tömörítéshez!")));
                return;
            }

            // RunWorkerAsync throws InvalidOperationException if the worker is still running, in
            // which case isBusy is not set.
            this.DownloadWorker.RunWorkerAsync();
            isBusy = true;
        }


        #region DownloadWorker

        private void DownloadWorker_DoWork(object sender,
          DoWorkEventArgs e)
        {
            // If either value is empty the else branch throws, which reaches RunWorkerCompleted as
            // e.Error and sets the error flags without raising ErrorEvent.
            if (!string.IsNullOrEmpty(_localUpdateProgram.ProgramURLPath)
                && !string.IsNullOrEmpty(_localUpdateProgram.ProgramDownloadedPath))
            {
                string fileURL = _localUpdateProgram.ProgramURLPath;
                string path = _localUpdateProgram.ProgramDownloadedPath;

                // Built outside the try, so a malformed URL also takes the completion error path
                // without ErrorEvent.
                Uri fileUri = new Uri(fileURL);
                try
                {
                    // This first request only reads ContentLength and is closed at once; the body
                    // itself is fetched by a second request through WebClient.
                    HttpWebResponse httpWebResponse = (HttpWebResponse)WebRequest.Create(fileUri).GetResponse();
                    long sourceLength = httpWebResponse.ContentLength;
                    httpWebResponse.Close();

                    long curLength = 0;
                    using (WebClient client = new WebClient())
                    using (Stream source = client.OpenRead(fileUri))
                    using (Stream destination = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        int byteRead = 0;
                        byte[] buffer = new byte[8192];

                        while ((byteRead = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            destination.Write(buffer, 0, byteRead);
                            curLength += byteRead;
                            // The double cast avoids integer division; for a 20480-byte file,
                            // chunks of 8192 give 40, then 80, then 100 after the final 4096
                            // bytes.
                            ProgresBarValue = (int)((double)curLength / sourceLength * 100);
                        }
                        destination.Close();
                        source.Close();
                    }


                }
                catch (Exception ex)
                {
                    // Progress and flags are reset here, ErrorEvent gets a new exception holding
                    // only the message, and the rethrow makes RunWorkerCompleted see e.Error and
                    // apply the same error state again.
                    ProgresBarValue = 0;
                    IsDownloadSucces = false;
                    IsDownloadError = true;
                    if (ErrorEvent != null)
                        ErrorEvent(this, new System.IO.ErrorEventArgs(new Exception(ex.Message)));
                    throw;
                }

            }
            else
            {
                throw new Exception("A programnak nincsen megadva letöltési címe vagy helye!");
            }
        }


        private void DownloadWorker_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            // A null Error means DoWork returned normally, including when no chunk was read.
            if (e.Error == null)
            {
                IsDownloadSucces = true;
                IsDownloadError = false;
                // Forced to 100 regardless of the last computed percentage.
                ProgresBarValue = 100;
                if (DownLoadSuccesEvent != null)
                    DownLoadSuccesEvent(_localUpdateProgram, new EventArgs());
            }
            else
            {
                IsDownloadSucces = false;
                IsDownloadError = true;
                ProgresBarValue = 0;
            }

            // Cleared only after the flags and the success event, so isBusy turning false marks a
            // settled result.
            isBusy = false;

        }
        #endregion
        #endregion
    }
}
