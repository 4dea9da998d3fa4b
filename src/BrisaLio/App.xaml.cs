/*
 * Startup handler creates and shows the MainWindow, which then runs the whole update flow.
 */
using System.Windows;

namespace BrisaLio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
           MainWindow _form = new MainWindow();
           _form.Show();
        }
    }
}
