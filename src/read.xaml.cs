using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;

namespace IND246_File_Transfer_Tool
{
    /// <summary>
    /// Interaction logic for Read.xaml
    /// </summary>
    public partial class Read : Window
    {
        public Read()
        {
            InitializeComponent();
            label_file.Content = MainWindow.selected_file;
            textBox_file_path.Text = MainWindow.local_file;
            Title = MainWindow.rm.GetString("ReadFromTerminal");
            label_file_name.Content = MainWindow.rm.GetString("FileName");
            button_esc.Content = MainWindow.rm.GetString("Esc");
            button_start.Content = MainWindow.rm.GetString("Start");
            label_transfer.Content = MainWindow.rm.GetString("Transfer");
            // The timer polls the shared close_child flag every 500 ms so a communication error
            // elsewhere closes this window.
            System.Windows.Threading.DispatcherTimer closeWindowTimer = new System.Windows.Threading.DispatcherTimer();
            closeWindowTimer.Tick += new EventHandler(closeWindowTimer_Tick);
            closeWindowTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            closeWindowTimer.Start();
            // Stopped once the window has closed, so the timer no longer holds it.
            Closed += (sender, e) => closeWindowTimer.Stop();
        }

        //METHODS
        private void button_browse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "Comma Separated (*.csv)|*.csv|All Files (*.*)|*.*";
            saveFileDialog1.FileName = MainWindow.selected_file;
            // A cancelled dialog keeps the existing path.
            if (saveFileDialog1.ShowDialog(this) == true)
                textBox_file_path.Text = saveFileDialog1.FileName;
        }

        private void button_esc_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sets the local path and the reading flag, which the wait worker turns into the read;
        /// no data is read from here.
        /// </summary>
        private void button_start_Click(object sender, RoutedEventArgs e)
        {
            if (textBox_file_path.Text == "")
            {
                MessageBox.Show(MainWindow.rm.GetString("NoFileSelected"), MainWindow.rm.GetString("FileTransferTool"),
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            MainWindow.local_file = textBox_file_path.Text;
            MainWindow.reading = true;
            Close();
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Returns focus to the owner window whichever way this window closes.
            Owner.Focus();
        }
        //Force close when comm error
        private void closeWindowTimer_Tick(object sender, EventArgs e)
        {
            if (MainWindow.close_child)
            {
                Close();
            }
        }
    }
}
