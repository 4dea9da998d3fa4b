/*
 * Wraps an update worker held in the DataContext of AlapGrid. The control passes inputs down to
 * the worker and passes its progress events up to the owner. Property setters push the program and
 * the path into the worker, and the Start methods launch the worker's backup or unzip step. Three
 * handlers re-raise the worker's success and error events as this control's own events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BrisaLio.Model;

namespace BrisaLio.Control
{
    /// <summary>
    /// Interaction logic for UpdateProcessControl.xaml
    /// </summary>
    public partial class UpdateProcessControl : UserControl
    {
        public UpdateProcessControl()
        {
            InitializeComponent();
            // The control becomes its own DataContext, while the worker is read from AlapGrid's
            // DataContext after InitializeComponent; each cast throws if that context holds
            // anything other than a VM.UpdateProcessWorker.
            DataContext = this;            
            ((VM.UpdateProcessWorker)AlapGrid.DataContext).BackUpZipSucces += UpdateProcessControl_BackUpZipSucces;
            ((VM.UpdateProcessWorker)AlapGrid.DataContext).ErrorEvent += UpdateProcessControl_ErrorEvent;
            ((VM.UpdateProcessWorker)AlapGrid.DataContext).UnZipSucces += UpdateProcessControl_UnZipSucces;
        }

        private void UpdateProcessControl_UnZipSucces(object sender, EventArgs e)
        {
            if (UnZipSucces != null)
                UnZipSucces(sender, e);
        }

        private void UpdateProcessControl_ErrorEvent(object sender, EventArgs e)
        {
            OnErrorEventChanged(sender, e);
        }

        /// <summary>
        /// Raised with this control as the sender, unlike the two success events, which pass the
        /// worker's sender through unchanged.
        /// </summary>
        private void OnErrorEventChanged(object sender, EventArgs e)
        {
            if (ErrorEven != null)
                ErrorEven(this, e);
        }

        private void UpdateProcessControl_BackUpZipSucces(object sender, EventArgs e)
        {
            OnBackUpZipSuccesChange(sender, e);
        }

        private void OnBackUpZipSuccesChange(object sender, EventArgs data)
        {
            if (BackUpZipSucces != null)
                BackUpZipSucces(sender, data);
        }

        private UpdatedProgram _updateProgram;
        /// <summary>
        /// Bindings and XAML set dependency properties through SetValue directly, so only
        /// assignments made in code through this setter reach the worker and the Felirat caption; a
        /// null value fails at ProgramName.
        /// </summary>
        public UpdatedProgram UpdateProgram
        {
            get { return (UpdatedProgram)GetValue(UpdateProgramProperty); }
            set
            {
                _updateProgram = value;
                SetValue(UpdateProgramProperty, value);
                ((VM.UpdateProcessWorker)AlapGrid.DataContext).LocalUpdateProgram = value;
                Felirat.Text = value.ProgramName;
            }
        }

        string _myProgramPrivate = "";

        /// <summary>
        /// Same pattern as UpdateProgram: a code assignment forwards the path to the worker, while
        /// a binding only updates the dependency property.
        /// </summary>
        public string MyProgramPath
        {
            get { return (string)GetValue(MyProgramPathProperty); }
            set
            {
                _myProgramPrivate = value;
                SetValue(MyProgramPathProperty, value);
                ((VM.UpdateProcessWorker)AlapGrid.DataContext).MyProgramPath = value;
            }
        }



        public static readonly DependencyProperty UpdateProgramProperty = DependencyProperty.Register("UpdateProgram", typeof(UpdatedProgram), typeof(UpdateProcessControl), new PropertyMetadata());
        public static readonly DependencyProperty MyProgramPathProperty = DependencyProperty.Register("MyProgramPath", typeof(string), typeof(UpdateProcessControl), new PropertyMetadata());


        public event EventHandler BackUpZipSucces;

        /// <summary>
        /// Only starts the worker's backup step; the worker's BackUpZipSucces event is relayed
        /// through this control's event of the same name.
        /// </summary>
        public void StartBackUpProcess()
        {
            ((VM.UpdateProcessWorker)AlapGrid.DataContext).StartBackUpWorker();
        }
        /// <summary>
        /// Only starts the worker's unzip step; the worker's UnZipSucces event reaches subscribers
        /// through the handler wired up in the constructor.
        /// </summary>
        public void StartUnZipProcess()
        {
            ((VM.UpdateProcessWorker)AlapGrid.DataContext).StartUnZipWorker();
        }

        public event EventHandler RenameSucces;

         public event EventHandler UnZipSucces;

         public event EventHandler ErrorEven;

}
}
