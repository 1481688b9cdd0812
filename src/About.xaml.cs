/*
 * Shows the localized application name and the executing assembly's version in a window whose
 * texts all come from MainWindow.rm, and closes it from the Esc button.
 */
using System.Reflection;
using System.Windows;

namespace IND246_File_Transfer_Tool
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            Title = MainWindow.rm.GetString("FileTransferTool");
            label_name.Content = MainWindow.rm.GetString("FileTransferTool");
            // The localized word for version, a space, then the assembly version as
            // Version.ToString() prints it.
            label_version.Content = MainWindow.rm.GetString("Version") + " " + Assembly.GetExecutingAssembly().GetName().Version;
            button_esc.Content = MainWindow.rm.GetString("Esc");
        }

        private void button_esc_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
