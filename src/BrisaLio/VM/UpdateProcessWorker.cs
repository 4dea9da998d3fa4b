/*
 * Backs up a program's folders into zips and then unpacks the downloaded update into each of them,
 * using two BackgroundWorkers that share the program, busy flag and progress value.
 * StartBackUpWorker runs a ZipManager zip job per entry of ProgramPaths, and StartUnZipWorker
 * extracts the downloaded file into each of those folders. Both poll the job's State through
 * WaitForZipEnd and throw IOException unless it ends as Finish. The completion handlers set
 * progress to 100 on success or 50 on error, raise ErrorEvent with the exception on error, and
 * clear isBusy; nothing here starts one worker from the other.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Windows;
using BrisaLio.Managers;
using BrisaLio.Model;
using WebDownload;

namespace BrisaLio.VM
{
    public class UpdateProcessWorker : ViewModelBaseClass
    {
        #region EventDefinition

        /// <summary>
        /// Ez frissíti a progresbart
        /// </summary>
        private BackgroundWorker BackUpWorker;
        /// <summary>
        /// Each worker has its own DoWork and completion handlers, but both write the shared isBusy
        /// and ProgresBarValue.
        /// </summary>
        private BackgroundWorker UnZipWorker;

        /// <summary>
        /// Raised from the backup completion handler with the UpdatedProgram as sender.
        /// </summary>
        public event EventHandler BackUpZipSucces;
        public event EventHandler RenameSucces;
        /// <summary>
        /// Raised from inside UnZipWorker's DoWork, on the worker thread, before the completion
        /// handler runs.
        /// </summary>
        public event EventHandler UnZipSucces;

        public event EventHandler ErrorEvent;
        #endregion

        public UpdateProcessWorker()
        {
            BackUpWorker = new BackgroundWorker();
            BackUpWorker.DoWork += BackUpWorker_DoWork;
            BackUpWorker.RunWorkerCompleted += BackUpWorker_RunWorkerCompleted;
            UnZipWorker = new BackgroundWorker();
            UnZipWorker.DoWork += UnZipWorker_DoWork;
            UnZipWorker.RunWorkerCompleted += UnZipWorker_RunWorkerCompleted;
        }

        #region Objektum-dobozolt változok

        private bool _isBusy;
        private int _progressBarValue;
        private UpdatedProgram _localUpdateProgram;
        private string _myProgramsPath;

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
                // IsSuccesVisibility is computed from progress, so it is notified on every
                // progress change.
                OnPropertyChanged("IsSuccesVisibility");
            }
        }

        /// <summary>
        /// Mappa , ahol Saját program vagyon tárólva
        /// </summary>
        public string MyProgramPath
        {
            get
            {
                return _myProgramsPath;
            }

            set
            {
                // Null is stored as an empty string, so the getter never returns null.
                _myProgramsPath = value == null ? "" : value;
                OnPropertyChanged("MyProgramPath");
            }
        }

        public Visibility IsSuccesVisibility
        {
            get
            {
                // Only an exact 100 shows the icon; the 50 set on error keeps it Hidden.
                if (_progressBarValue != 100)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }

            // Assignments are ignored because the value is always derived from progress.
            set
            {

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
        /// Elindítja a BackupWorkert
        /// </summary>
        public void StartBackUpWorker()
        {
            if (_localUpdateProgram == null)
            {
                if (ErrorEvent != null)
                    ErrorEvent(this, new System.IO.ErrorEventArgs(new Exception("A nincsen megadva program a tömörítéshez!")));
                return;
            }
            BackUpWorker.RunWorkerAsync();
            isBusy = true;
        }

        /// <summary>
        /// Elindítja az UnZipWorkert
        /// </summary>
        public void StartUnZipWorker()
        {
            if (_localUpdateProgram == null)
            {
                if (ErrorEvent != null)
                    ErrorEvent(this, new System.IO.ErrorEventArgs(new Exception("A nincsen megadva program a kicsomagoláshoz!")));
                return;
            }
            UnZipWorker.RunWorkerAsync();
            isBusy = true;
        }

        private void UnZipWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Returning here ends DoWork normally, so the completion handler still treats the run
            // as success and sets progress to 100.
            if (_localUpdateProgram == null)
            {
                if (ErrorEvent != null)
                    ErrorEvent(this, new System.IO.ErrorEventArgs(new Exception("A nincsen megadva program a kicsomagoláshoz!")));
                return;
            }

            // Folders are extracted one at a time; the first failure throws and stops the loop,
            // leaving folders handled before it already extracted.
            foreach (ProgramPath p in _localUpdateProgram.ProgramPaths)
            {
                MultiThreadUnZip unZip = ZipManager.Instance.NewUnZipFileToFolder(_localUpdateProgram.ProgramDownloadedPath,
                    p.FolderPath, _localUpdateProgram.ProgramExeName, _localUpdateProgram.ProgramName);
                // The lambda re-reads unZip.State on every poll, so WaitForZipEnd sees the job's
                // current state.
                if (WaitForZipEnd(() => unZip.State) != ZipState.Finish)
                    throw new IOException("A " + p.FolderPath + " frissítése nem sikerült!");
            }

            if (UnZipSucces != null)
                UnZipSucces(_localUpdateProgram, new EventArgs());
        }

        private void UnZipWorker_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                ProgresBarValue = 100;
            }
            else
            {
                // Errors leave progress at 50 rather than 0.
                ProgresBarValue = 50;
                if (ErrorEvent != null)
                    ErrorEvent(this, new System.IO.ErrorEventArgs(e.Error));
            }
            isBusy = false;

        }

        /// <summary>
        /// Megvárja, hogy a tömörítés / kicsomagolás befejeződjön vagy hibára fusson
        /// </summary>
        private static ZipState WaitForZipEnd(Func<ZipState> state)
        {
            // The loop polls every 100 ms while the state is Waiting or Ziping, and the state is
            // read again after the loop, so the returned value, such as Finish, can differ from
            // the one that ended it; the blocking sleep runs on the worker thread.
            while (state() == ZipState.Waiting || state() == ZipState.Ziping)
            {
                System.Threading.Thread.Sleep(100);
            }
            return state();
        }
        #endregion

        #region BackUpWorker

        private void BackUpWorker_DoWork(object sender,
            DoWorkEventArgs e)
        {
            // DoWork has no null check of its own and depends on StartBackUpWorker's guard; each
            // folder is zipped as a separate job, in order.
            foreach (ProgramPath p in _localUpdateProgram.ProgramPaths)
            {
                MultiThreadZip zip = ZipManager.Instance.NewZipFolder(p.FolderPath,
                    _localUpdateProgram.ProgramExeName, _localUpdateProgram.ProgramName);
                if (WaitForZipEnd(() => zip.State) != ZipState.Finish)
                    throw new IOException("A " + p.FolderPath + " mentése nem sikerült!");
            }
        }

        private void BackUpWorker_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // Success is signalled by progress reaching 100 before BackUpZipSucces is raised,
                // so IsSuccesVisibility already shows when handlers run.
                ProgresBarValue = 100;
                if (BackUpZipSucces != null)
                    BackUpZipSucces(_localUpdateProgram, new EventArgs());
            }
            else
            {
                ProgresBarValue = 50;
                if (ErrorEvent != null)
                    ErrorEvent(this, new System.IO.ErrorEventArgs(e.Error));
            }
            isBusy = false;
        }
        #endregion
    }
}
