/*
 * A button that shows a caption and a picture taken from two dependency properties, so both can be
 * set in markup or through bindings. Each property's change callback copies the new value into a
 * named part, text for the caption and image for the picture. InitializeComponent in the
 * constructor creates those parts.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FastDown.Components
{
    /// <summary>
    /// ImageButton.xaml 的交互逻辑
    /// </summary>
    public partial class ImageButton : Button
    {
        /// <summary>
        /// 设置按钮文字依赖属性
        /// </summary>
        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(ImageButton),
                new FrameworkPropertyMetadata("", new PropertyChangedCallback(TextPropertyChangedCallback)));
        /// <summary>
        /// 获取或设置按钮文字
        /// </summary>
        [Description("获取或设置按钮文字")]
        [Category("Common Properties")]
        public string Text
        {
            // Reads the dependency property value; the default is an empty string, and the caption
            // part is only updated through the change callback below.
            get { return this.GetValue(TextProperty) as string; }
            set { this.SetValue(TextProperty, value); }
        }
        /// <summary>
        /// Runs on every change of Text, whether the value comes from the property or from a
        /// binding; the as check skips any object that isn't an ImageButton.
        /// </summary>
        private static void TextPropertyChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ImageButton tb = o as ImageButton;
            if (tb != null)
            {
                // Converts the new value to text for the Content of the text part.
                tb.text.Content = e.NewValue.ToString();
            }
        }


        /// <summary>
        /// 图片依赖属性
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty
            = DependencyProperty.Register(
                "ImageSource",
                typeof(ImageSource),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(ImageSourceChangedCallback)));
        /// <summary>
        /// 获取或设置按钮图片
        /// </summary>
        [Description("获取或设置按钮图片")]
        [Category("Common Properties")]
        public ImageSource ImageSource
        {
            get { return this.GetValue(ImageSourceProperty) as ImageSource; }
            set { this.SetValue(ImageSourceProperty, value); }
        }
        /// <summary>
        /// Same pattern for the picture: the registered type admits only an ImageSource or null,
        /// and null clears the image part.
        /// </summary>
        private static void ImageSourceChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ImageButton tb = o as ImageButton;
            if (tb != null)
            {
                tb.image.Source = e.NewValue as ImageSource;
            }
        }


        public ImageButton()
        {
            InitializeComponent();
        }
    }
}
