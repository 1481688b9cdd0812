/*
 * Dialog in which the user picks a local CSV file to send to the terminal file named in
 * MainWindow.selected_file. Start reads the file and, for count.csv, perm_id.csv and target.csv,
 * runs the matching DataIntegrity checks. When these pass, it sets MainWindow.writing and
 * local_file and closes the window, so the transfer itself is started elsewhere from those values.
 * A 500 ms DispatcherTimer closes the window whenever MainWindow.close_child is set, which
 * VariableAccess does after a failed connect or a serial read timeout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;

namespace IND246_File_Transfer_Tool
{
    /// <summary>
    /// Interaction logic for Write.xaml
    /// </summary>
    public partial class Write : Window
    {
        public Write()
        {
            InitializeComponent();
            // The selected terminal file and the last local path come from MainWindow's static
            // members, and the labels use its localised strings.
            label_file.Content = MainWindow.selected_file;
            textBox_file_path.Text = MainWindow.local_file;
            Title = MainWindow.rm.GetString("WriteToTerminal");
            label_file_name.Content = MainWindow.rm.GetString("FileName");
            button_esc.Content = MainWindow.rm.GetString("Esc");
            button_start.Content = MainWindow.rm.GetString("Start");
            label_transfer.Content = MainWindow.rm.GetString("Transfer");
            // The timer polls close_child twice a second, so a communication error on another
            // thread can close this window.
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
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Multiselect = false;
            openFileDialog1.Filter = "Comma Separated (*.csv)|*.csv|All Files (*.*)|*.*";
            openFileDialog1.ShowDialog(this);
            // FileName stays empty when the dialog is cancelled, so the earlier path is kept.
            if (openFileDialog1.FileName != "")
                textBox_file_path.Text = openFileDialog1.FileName;
        }

        private void button_esc_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button_start_Click(object sender, RoutedEventArgs e)
        {
            bool pass = true;
            try
            {
                // Any exception here, such as an empty or missing path or a failure inside a
                // DataIntegrity check, is caught below and reported as ErrorReading.
                List<string> read_temp = File.ReadAllLines(textBox_file_path.Text).ToList();
                // For each known file the checks run in this order: maximum number of records,
                // number of fields, then each field. The first failure shows its message and
                // blocks the write, and any other file name is not validated at all.
                switch (MainWindow.selected_file)
                {
                    case "count.csv":
                        if(!DataIntegrity.CountingCheckMaxNumOfRecords(read_temp))
                        {
                            MessageBox.Show(MainWindow.rm.GetString("MaxNumRecords"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            pass = false;
                            break;
                        }
                        if (!DataIntegrity.CountingCheckNumOfFields(read_temp))
                        {
                            MessageBox.Show(MainWindow.rm.GetString("InvalidNumFields"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            pass = false;
                            break;
                        }
                        if (!DataIntegrity.CountingCheckEachField(read_temp))
                        {
                            MessageBox.Show(MainWindow.rm.GetString("DataFormatError"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            pass = false;
                        }
                        break;
                    case "perm_id.csv":
                        if(!DataIntegrity.PermIDCheckMaxNumOfRecords(read_temp))
                        {
                            MessageBox.Show(MainWindow.rm.GetString("MaxNumRecords"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            pass = false;
                            break;
                        }
                        if (!DataIntegrity.PermIDCheckNumOfFields(read_temp))
                        {
                            MessageBox.Show(MainWindow.rm.GetString("InvalidNumFields"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            pass = false;
                            break;
                        }
                        if (!DataIntegrity.PermIDCheckEachField(read_temp))
                        {
                            MessageBox.Show(MainWindow.rm.GetString("DataFormatError"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            pass = false;
                        }
                        break;
                    case "target.csv":
                        if (!DataIntegrity.TargetCheckMaxNumOfRecords(read_temp))
                        {
                            MessageBox.Show(MainWindow.rm.GetString("MaxNumRecords"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            pass = false;
                            break;
                        }
                        // The else-if gives the same effect as the breaks in the other cases, so
                        // the field check runs only when the field count is valid.
                        if (!DataIntegrity.TargetCheckNumOfFields(read_temp))
                        {
                            MessageBox.Show(MainWindow.rm.GetString("InvalidNumFields"), MainWindow.rm.GetString("FileTransferTool"), 
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                            pass = false;
                        }else if(!DataIntegrity.TargetCheckEachField(read_temp))
                        {
                            MessageBox.Show(MainWindow.rm.GetString("DataFormatError"), MainWindow.rm.GetString("FileTransferTool"),
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                            pass = false;
                        }
                        break;
                }
                if (pass)
                {
                    // writing and local_file are set before Close, so they are in place once the
                    // window has closed.
                    MainWindow.writing = true;
                    MainWindow.local_file = textBox_file_path.Text;
                    Close();
                }
            }
            catch
            {
                MessageBox.Show(MainWindow.rm.GetString("ErrorReading"), MainWindow.rm.GetString("FileTransferTool"), 
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Uses Owner, which must be set when the window is shown, to return focus to the
            // owning window.
            Owner.Focus();
        }
        //Force close when comm error
        private void closeWindowTimer_Tick(object sender, EventArgs e)
        {
            // The window closes as soon as the flag is seen; the flag itself is left set here.
            if (MainWindow.close_child)
            {
                Close();
            }
        }
    }
}
