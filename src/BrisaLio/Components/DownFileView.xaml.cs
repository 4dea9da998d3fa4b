/*
 * Shows one transfer as a row of labels, a progress bar and a state image, and turns byte counts
 * into short unit strings. DownfileView keeps no copy of most values; each setter writes straight
 * into a named control, so callers push fresh numbers on every update. The size and speed setters
 * format their numbers through NumberToByteString. A double-click on the progress bar raises a
 * flag that the row's owner can poll.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FastDown.Components
{
    /// <summary>
    /// DownfileView.xaml 的交互逻辑
    /// </summary>
    public partial class DownfileView : UserControl
    {
        /// <summary>
        /// States a row can show; in the _State setter each value picks one image brush from the
        /// control's resources by key.
        /// </summary>
        public enum DownFileViewState
        {
            Downloading,
            Pause,
            Stop,
            Finish,
            Error,
            Ziping,
            ZipingFinish,
            UnZiping,
            UnzipingFinish,
        }

        /// <summary>
        /// Backing field for _State; every other displayed value lives only in the controls
        /// themselves.
        /// </summary>
        DownFileViewState state;

        /// <summary>
        /// Reads back whatever the label currently shows, so the getter returns the label content
        /// as text rather than a separately stored string.
        /// </summary>
        public string _FileName
        {
            get { return label_fileName.Content.ToString(); }
            set { label_fileName.Content = value; }
        }
        public string _SavePath
        {
            get { return label_savePath.Content.ToString(); }
            set { label_savePath.Content = value; }
        }
        public string _WebSource
        {
            get { return label_webSource.Content.ToString(); }
            set { label_webSource.Content = value; }
        }
        /// <summary>
        /// Write-only: the number goes into the label as text with one decimal, e.g. 1536 is shown
        /// as 1.5 KB.
        /// </summary>
        public long _CurrentSize
        {
            set { label_currentSize.Content = NumberToByteString.Convert(value, 1); }
        }
        public long _MaxSize
        {
            set { label_maxSize.Content = NumberToByteString.Convert(value, 1); }
        }
        /// <summary>
        /// Uses two decimals and appends a per-second suffix, e.g. 2560 becomes 2.5 KB/s.
        /// </summary>
        public int _Speed
        {
            set { label_speed.Content = NumberToByteString.Convert(value, 2) + "/s"; }
        }
        /// <summary>
        /// Keeps the label and the progress bar in step; the value is shown as given, with no
        /// clamping.
        /// </summary>
        public int _Percent
        {
            set
            {
                label_percent.Content = (value + "%");
                progressBar_percent.Value = value;
            }
        }
        /// <summary>
        /// Set to true by a double-click on the progress bar; nothing in this class clears it, so
        /// code that polls it keeps seeing true from then on.
        /// </summary>
        public bool _UserPressButtonFinis { get; set; }


        public DownFileViewState _State
        {
            get { return state; }
            // Stores the state and swaps the background image, looking up the brush by its
            // resource key; a value outside the nine cases keeps the previous image.
            set
            {
                state = value;
                switch (state)
                {
                    case DownFileViewState.Downloading:
                        grid_image_state.Background = (ImageBrush)this.Resources["imagebrush_down"];
                        break;
                    case DownFileViewState.Pause:
                        grid_image_state.Background = (ImageBrush)this.Resources["imagebrush_pause"];
                        break;
                    case DownFileViewState.Stop:
                        grid_image_state.Background = (ImageBrush)this.Resources["imagebrush_stop"];
                        break;
                    case DownFileViewState.Finish:
                        grid_image_state.Background = (ImageBrush)this.Resources["imagebrush_finish"];
                        break;
                    case DownFileViewState.Error:
                        grid_image_state.Background = (ImageBrush)this.Resources["imagebrush_error"];
                        break;
                    case DownFileViewState.UnZiping:
                        grid_image_state.Background = (ImageBrush)this.Resources["imagebrush_UnZiping"];
                        break;
                    case DownFileViewState.UnzipingFinish:
                        grid_image_state.Background = (ImageBrush)this.Resources["imagebrush_UnzipingFinish"];
                        break;
                    case DownFileViewState.Ziping:
                        grid_image_state.Background = (ImageBrush)this.Resources["imagebrush_Ziping"];
                        break;
                    case DownFileViewState.ZipingFinish:
                        grid_image_state.Background = (ImageBrush)this.Resources["imagebrush_ZipingFinish"];
                        break;
                }
            }
        }
        /// <summary>
        /// InitializeComponent must run first because every setter writes into named controls; the
        /// row then starts with placeholders and the Error image until a real state is assigned.
        /// </summary>
        public DownfileView()
        {
            InitializeComponent();
            _CurrentSize = 0;
            _FileName = "N/A";
            _MaxSize = 0;
            _Percent = 0;
            _SavePath = "N/A";
            _Speed = 0;
            _WebSource = "N/A";
            _State = DownFileViewState.Error;
        }

        /// <summary>
        /// Only records the gesture; acting on it is left to code that polls _UserPressButtonFinis.
        /// </summary>
        private void ProgressBar_percent_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _UserPressButtonFinis = true;
        }
    }

    /// <summary>
    /// Scales a byte count down by 1024 until it fits and picks the unit from speedTypes by the
    /// number of divisions made.
    /// </summary>
    internal class NumberToByteString
    {
        static public string[] speedTypes = new string[] { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Integer variant: each division truncates, so 1536 gives 1 KB. The loop runs only while
        /// the value is above 1024, so exactly 1024 stays 1024 B.
        /// </summary>
        static public string Convert(long v)
        {
            int type = 0;
            while (v > 1024)
            {
                v /= 1024;
                ++type;
            }
            // Five units cover at most four divisions; a value still above 1024 after dividing
            // down to terabytes reaches index five and yields the Overflow! text instead.
            if (type >= speedTypes.Length)
                return "Overflow!";
            return v + " " + speedTypes[type];
        }

        /// <summary>
        /// Floating variant that keeps the fraction and rounds to point decimals, e.g.
        /// Convert(1536, 1) divides once to 1.5 and returns 1.5 KB.
        /// </summary>
        static public string Convert(long v, int point)
        {
            int type = 0;
            double vv = v;
            while (vv > 1024)
            {
                vv /= 1024;
                ++type;
            }
            if (type >= speedTypes.Length)
                return "Overflow!";
            return Math.Round(vv, point) + " " + speedTypes[type];
        }
    }
}
