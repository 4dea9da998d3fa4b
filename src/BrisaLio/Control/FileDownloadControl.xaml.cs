/*
 * Wraps a VM.FileDownloadWorker held as AlapGrid's DataContext. Setting UpdateProgram hands the
 * program to the worker and shows its name, and StartDownLoad starts the worker. The worker's
 * success and error events are re-raised as DownloadSucces and ErrorEven.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrisaLio
{
    /// <summary>
    /// Interaction logic for FileDownloadControl.xaml
    /// </summary>
    public partial class FileDownloadControl : UserControl
    {
        Model.UpdatedProgram _updateProgram = null;

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
				"Text", typeof(string), typeof(FileDownloadControl),
				new PropertyMetadata((PropertyChangedCallback)null ) );

        public static readonly DependencyProperty UpdateProgramProperty = DependencyProperty.Register(
                "UpdateProgram", typeof(Model.UpdatedProgram), typeof(FileDownloadControl),
                new PropertyMetadata((PropertyChangedCallback)null));

		/// <summary>
		/// Successful download of file succes event
		/// </summary>
		public event EventHandler DownloadSucces;

		/// <summary>
		/// Be-/kirakó fájl esemény modell
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="data"></param>
		private void OnDownloadSuccesChange(object sender, EventArgs data)
		{
			if (DownloadSucces != null)
			{
				DownloadSucces(sender, data);
			}
		}

		/// <summary>
		/// Lefutott a file letöltése
		/// </summary>
		private void FileDownloadControl_DownLoadSuccesEvent(object sender, EventArgs e) {

			// The sender passed on is the control's DataContext, which the constructor sets to the
			// control itself, not the worker that raised the event.
			this.OnDownloadSuccesChange(this.DataContext, e);
		}

		public event EventHandler ErrorEven;

		/// <summary>
		/// Hibta ért file letöltés közben
		/// </summary>
		private void FileDownloadControl_ErrorEvent(object sender, EventArgs e) {
			OnErrorEventChanged(sender, e);
		}

		/// <summary>
		/// Be-/kirakó fájl esemény modell
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnErrorEventChanged(object sender, EventArgs e) {
			if (ErrorEven != null)	{
				// Raised with this control as sender, whatever object reported the error.
				ErrorEven(this, e);
			}
		}

		public FileDownloadControl() {
			InitializeComponent();

			// AlapGrid keeps its worker only if its DataContext is set on AlapGrid itself; the
			// casts below throw unless it is a VM.FileDownloadWorker.
			this.DataContext = this;

			((VM.FileDownloadWorker)(AlapGrid.DataContext)).DownLoadSuccesEvent += FileDownloadControl_DownLoadSuccesEvent;
			((VM.FileDownloadWorker)(AlapGrid.DataContext)).ErrorEvent += FileDownloadControl_ErrorEvent;
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set 
			{ 
			    // Felirat is updated only through this CLR setter; values written straight to
			    // TextProperty, as a XAML binding does, skip it.
			    Felirat.Text = value;
				SetValue(TextProperty, value); 
			}
		}

		public Model.UpdatedProgram UpdateProgram
		{
			get => (Model.UpdatedProgram)GetValue( UpdateProgramProperty );
			set 
			{
				_updateProgram = value;
				SetValue(UpdateProgramProperty, value);
				((VM.FileDownloadWorker)(AlapGrid.DataContext)).LocalUpdateProgram = value;
				// A null value throws here, after it has already been stored and passed to the
				// worker.
				Felirat.Text = value.ProgramName;
			}
		}

		public void StartDownLoad()
		{
			((VM.FileDownloadWorker)(AlapGrid.DataContext)).DownloadStart();
		}
	}
}
