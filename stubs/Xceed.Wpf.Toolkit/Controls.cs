// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit), which the package registry does not serve:
// it maps the toolkit's xmlns to the two controls that MainWindow.xaml uses, each a plain TextBox.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
    }

    public class MaskedTextBox : TextBox
    {
    }
}
