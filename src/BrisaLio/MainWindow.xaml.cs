/*
 * Drives the update as four stages over the view model's FressProgramList, with each program shown
 * as a progress view in a panel. A StartNewDownload event from the view model starts one download
 * per program. When every program is flagged downloaded, one zip job per ProgramPath is started
 * through ZipManager.NewZipFolder. When every ProgramPath is marked Zip, the downloaded archives
 * are unzipped into those folders. When all are marked UnZip, each program's exe is launched. Each
 * stage clears its panel and advances TabItemSelected and StepSucces. Progress is tracked only
 * through flags on the shared model objects, which the Finished handlers set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrisaLio.Managers;
using BrisaLio.Model;

namespace BrisaLio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Ablak inicializálás
        /// </summary>
        public MainWindow()
        {
            try
            {
                // Handlers are attached before the welcome box appears. The casts require
                // DataContext to be a VM.BrisaLioViewModel once InitializeComponent returns;
                // otherwise the catch below reports the error.
                InitializeComponent();
                ((VM.BrisaLioViewModel)this.DataContext).StartNewDownload += MainWindow_StartNewDownload;
                ((VM.BrisaLioViewModel)this.DataContext).ErrorEvent += MainWindow_ErrorEvent;
                ((VM.BrisaLioViewModel)this.DataContext).MessageBoxEvent += MainWindow_MessageBoxEvent;

                // Resizing happens only when the primary work area starts at the left edge of the
                // virtual screen. With no secondary screen the window takes half the work area.
                // Otherwise its width is half of what lies beyond the primary work area, e.g. a
                // 3200-pixel virtual width and a 1920-pixel work area give 640.
                if (SystemParameters.VirtualScreenLeft == SystemParameters.WorkArea.Left)
                {
                    var s = System.Windows.Forms.Screen.AllScreens.Where(screen => !screen.Primary).FirstOrDefault();
                    if (s == null)
                    {
                        Width = SystemParameters.WorkArea.Width * 0.5;
                        Height = SystemParameters.WorkArea.Height * 0.5;
                    }
                    else
                    {
                        Width = (SystemParameters.VirtualScreenWidth - SystemParameters.WorkArea.Width) * 0.5;
                        Height = SystemParameters.VirtualScreenHeight * 0.5;
                    }
                }

                MessageBox.Show("Üdvözöljük! \n\r \n\r" +
                                "A frissítés megkezdése előtt kérjük zárjon be minden programot! \n\r \n\r" +
                                "A megjelenő ablakban töltse ki a hiányzó vásárlói adatokat.\n\r" +
                                "A frissítést a 'Frissítés indítása' gombbal tudja majd indítani.", "Dolphin Programok frissítése Online",
                                MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception _e)
            {
                // Any failure during construction, including one in InitializeComponent, is shown
                // as a message and the window is still created.
                MessageBox.Show(_e.Message, "Üzenet", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void MainWindow_MessageBoxEvent(object sender, string e)
        {
            MessageBox.Show(e, "Üzenet", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void MainWindow_ErrorEvent(object sender, string e)
        {
            MessageBox.Show(e, "Üzenet", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        ///	File-k letöltésének indítása 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_StartNewDownload(object sender, List<UpdatedProgram> e)
        {
            // Clearing first lets a repeated StartNewDownload replace the previous download views
            // instead of adding to them.
            DownloadBlocks.Children.Clear();
            ((VM.BrisaLioViewModel)this.DataContext).TabItemSelected = 1;
            ((VM.BrisaLioViewModel)this.DataContext).StepSucces = 1;

            // With an empty list no views and no Finished handlers are created, so the zip stage
            // is never reached from here.
            if (((VM.BrisaLioViewModel)this.DataContext).FressProgramList.Count > 0)
            {
                ((VM.BrisaLioViewModel)this.DataContext).SzovegFolyam = "Frissítések letöltése...\n\r";

                foreach (UpdatedProgram prognev in ((VM.BrisaLioViewModel)this.DataContext).FressProgramList)
                {
                    // Each program gets a download from ProgramURLPath to ProgramDownloadedPath,
                    // the temp .zip path derived from ProgramName.
                    FastDown.Components.DownFileViewEx fd = new FastDown.Components.DownFileViewEx(DownloadManager.Instance.NewDownload(prognev.ProgramURLPath, prognev.ProgramDownloadedPath, 5));
                    fd.Finished += DownFileViewEx_Finished;
                    DownloadBlocks.Children.Add(fd);
                }
            }
        }

        /// <summary>
        /// Letöltés végén meghívódó fv.
        /// </summary>
        /// <param name="FileName"></param>
        private void DownFileViewEx_Finished(string FileName)
        {
            // The finished file name minus ".zip" is matched against ProgramName, e.g. "Abc.zip"
            // marks the program named "Abc"; a name that matches no program marks nothing.
            string lprognev = FileName.Replace(".zip", "");

            if (((VM.BrisaLioViewModel)this.DataContext).FressProgramList.Where(elem => elem.ProgramName == lprognev).FirstOrDefault() != null)
            {
                ((VM.BrisaLioViewModel)this.DataContext).FressProgramList.Where(elem => elem.ProgramName == lprognev).First().ProgramIsDownloaded = true;
            }

            // Zipping starts from whichever Finished call finds every program flagged downloaded.
            if (((VM.BrisaLioViewModel)this.DataContext).FressProgramList.Where(elem => elem.ProgramIsDownloaded == false).Count() == 0)
            {
                MainWindow_StartZiping();
            }
        }

        /// <summary>
        /// Letöltés befejeződött fileok zipelésének inditása
        /// </summary>
        private void MainWindow_StartZiping()
        {
            // Stage two creates one zip job per ProgramPath of every program, passing the folder,
            // the exe name and the program name.
            UpdateProcessBlocks.Children.Clear();
            ((VM.BrisaLioViewModel)this.DataContext).TabItemSelected = 2;
            ((VM.BrisaLioViewModel)this.DataContext).StepSucces = 2;

            try
            {
                foreach (UpdatedProgram g in ((VM.BrisaLioViewModel)this.DataContext).FressProgramList)
                {
                    foreach (ProgramPath p in g.ProgramPaths)
                    {
                        FastDown.Components.DownFileViewEx fd = new FastDown.Components.DownFileViewEx(ZipManager.Instance.NewZipFolder(p.FolderPath,g.ProgramExeName, g.ProgramName));
                        fd.Finished += ZipFileViewEx_Finished;
                        UpdateProcessBlocks.Children.Add(fd);
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        private void ZipFileViewEx_Finished(string ZipedFolderPath)
        {
            // _ossz counts all ProgramPath entries and _kesz those marked Zip. For example, two
            // programs with one and two folders give 3, so unzipping starts when the third
            // folder's job finishes.
            int _ossz = 0;
            int _kesz = 0;
            foreach (UpdatedProgram prognev in ((VM.BrisaLioViewModel)this.DataContext).FressProgramList)
            {
                foreach (ProgramPath p in prognev.ProgramPaths)
                {
                    _ossz+=1;
                    // Every entry whose FolderPath equals the reported path is marked, so a folder
                    // listed under two programs is marked for both at once.
                    if (p.FolderPath == ZipedFolderPath)
                    {
                        p.Zip = true;
                    }
                    if (p.Zip)
                    {
                        _kesz += 1;
                    }
                }
            }

            if (_ossz == _kesz)
            {
                MainWindow_StartUnZiping();
            }
        }

        private void MainWindow_StartUnZiping()
        {
            // Stage three unzips each program's downloaded archive into every one of its folders,
            // with one job per ProgramPath. Job errors are appended to LogText.
            UnZipProcessBlocks.Children.Clear();
            ((VM.BrisaLioViewModel)this.DataContext).TabItemSelected = 3;
            ((VM.BrisaLioViewModel)this.DataContext).StepSucces = 3;

            try
            {
                foreach (UpdatedProgram g in ((VM.BrisaLioViewModel)this.DataContext).FressProgramList)
                {
                    foreach (ProgramPath p in g.ProgramPaths)
                    {
                        FastDown.Components.DownFileViewEx fd = new FastDown.Components.DownFileViewEx(ZipManager.Instance.NewUnZipFileToFolder(g.ProgramDownloadedPath, p.FolderPath, g.ProgramExeName, g.ProgramName));
                        fd.Finished += UnZipFileViewEx_Finished;
						fd.ProcessError += ZipFileViewEx_ProcessError;
                        UnZipProcessBlocks.Children.Add(fd);
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

		/// <summary>
		/// Attached only to the unzip views; the message is appended to LogText as is, with no
		/// separator added.
		/// </summary>
		private void ZipFileViewEx_ProcessError(string ErrorString)
		{
			((VM.BrisaLioViewModel)this.DataContext).LogText += ErrorString;

		}

		private void UnZipFileViewEx_Finished(string FolderPath)
        {
            // Same count as for zipping, but over the UnZip flags; when every folder is unzipped,
            // the programs are launched.
            int _ossz = 0;
            int _kesz = 0;
            foreach (UpdatedProgram prognev in ((VM.BrisaLioViewModel)this.DataContext).FressProgramList)
            {
                foreach (ProgramPath p in prognev.ProgramPaths)
                {
                    _ossz += 1;
                    if (p.FolderPath == FolderPath)
                    {
                        p.UnZip = true;
                    }
                    if (p.UnZip)
                    {
                        _kesz += 1;
                    }
                }
            }
            if (_ossz == _kesz)
            {
                MainWindow_StartRunAppLications();
            }
        }

        private void MainWindow_StartRunAppLications()
        {
            // The window shrinks to a quarter of the width and three quarters of the height and
            // moves to the lower right. For example, a 1920x1040 work area gives 480x780 at left
            // 1440, top 260. With a secondary screen the same is done within the width beyond the
            // primary work area.
            if (System.Windows.Forms.Screen.AllScreens.Where(s => !s.Primary).FirstOrDefault() == null)
            {
                Width = SystemParameters.WorkArea.Width * 0.25;
                Height = SystemParameters.WorkArea.Height * 0.75;
                Left = SystemParameters.WorkArea.Width - Width;
                Top = SystemParameters.WorkArea.Height * 0.25;
            }
            else
            {
                Width = (SystemParameters.VirtualScreenWidth - SystemParameters.WorkArea.Width) * 0.25;
                Height = SystemParameters.VirtualScreenHeight * 0.75;
                Left = SystemParameters.VirtualScreenWidth - SystemParameters.WorkArea.Width - Width;
                Top = SystemParameters.VirtualScreenHeight * 0.25;
            }

            ((VM.BrisaLioViewModel)this.DataContext).TabItemSelected = 4;
            ((VM.BrisaLioViewModel)this.DataContext).StepSucces = 4;

            // This box is modal, so the programs are launched only after the user closes it.
            MessageBox.Show("A frissítések előkészítése megtörtént.\n\r" +
                            "A következő lépésként minden egyes frissített program automatikusan elindul.\n\r" +
                            "Kérjük, minden elindult programnál az IGEN gomb megnyomásával futtassák le az adatbázis frissítést.\n\r", "Frissítés utolsó lépése",
                    MessageBoxButton.OK, MessageBoxImage.Information);

            foreach (UpdatedProgram prg in ((VM.BrisaLioViewModel)this.DataContext).FressProgramList)
            {
                foreach (ProgramPath ppath in prg.ProgramPaths)
                {
                    RunExeBox.Text += ppath.FolderPath + "\\" + prg.ProgramExeName +"\n" ;
                    Process _p = new Process();
                    // ProgramExeName is started with the program folder as its working directory,
                    // once per folder, so a program with two folders runs twice.
                    _p.StartInfo.WorkingDirectory = ppath.FolderPath;
                    _p.StartInfo.FileName = prg.ProgramExeName;
                    _p.Start();
                    // Dispose only releases this Process object; the started program keeps running
                    // and is not waited for.
                    _p.Dispose();
                }
            }

            ((VM.BrisaLioViewModel)this.DataContext).StepSucces = 5; 

            // StepSucces reaches 5 as soon as every program has been started, without waiting for
            // them; this closing box leaves the user to judge whether the updates ran.
            MessageBox.Show("Amennyiben minden Önök által használt program sikeresen elindult és az adatbázis frissítések hibaüzenet nélkül lefutottak," +
                            " akkor a frissítési folyamat lezárult.\n\r" +
                            "Megkezdhetik a programok használatát.", "Frissítés vége", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void letolt_ErrorEven(object sender, EventArgs e)
        {
            var invoicePrograms = ((VM.BrisaLioViewModel)this.DataContext).FressProgramList.Where(elem => elem.ProgramExeName == "Invoice");
        }

        /// <summary>
        /// Selects the whole text of the TextBox that gets focus.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).SelectionStart = 0;
            ((TextBox)sender).SelectionLength = ((TextBox)sender).Text.Length;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // MyProgramPath changes only when the folder dialog is confirmed with OK.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    ((VM.BrisaLioViewModel)this.DataContext).MyProgramPath = dialog.SelectedPath;
            }
        }

        private void CloseWindow_CanExec(object sender, CanExecuteRoutedEventArgs e)
        {
            // The close command is always available.
            e.CanExecute = true;
        }

        private void CloseWindow_Exec(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }
    }
}
