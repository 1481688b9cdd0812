using System;
using System.Linq;
using System.Windows.Controls.Ribbon;
using System.Windows.Data;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Resources;

namespace IND246_File_Transfer_Tool
{
    /// <summary>
    /// This is the main window of the application. Basic UI is handled here, with file throughput being handled by a worker thread.
    /// </summary>
    public partial class MainWindow : RibbonWindow
    {
        /// <summary>
        /// string representing the language currently in use. Two letter language codes are used.
        /// </summary>
        public static string language = "en"; // Default to English

        /// <summary>
        /// ResourceManager static object containing the ResourceManager object for a language resource file appropriate for <paramref name="language"/>
        /// </summary>
        public static ResourceManager rm = en.ResourceManager; // Defaulting to English

        /// <summary>
        /// string containing the name of the currently selected file to read from on the terminal
        /// </summary>
        public static string selected_file = "";

        /// <summary>
        /// string containing the path and name of the selected local (not on the terminal) file
        /// </summary>
        public static string local_file = "";

        /// <summary>
        /// string containing the working directory for configuration files. Location that would be returned by <paramref name="Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)"/>
        /// </summary>
        public static string appdata = "";

        /// <summary>
        /// bool used to give UI cues at initialization or while initialization is not yet complete
        /// </summary>
        public static bool loaded = false;

        /// <summary>
        /// bool indicating that the application is currently reading a file
        /// </summary>
        public static bool reading = false;

        /// <summary>
        /// bool indicating that the application is currently writing a file
        /// </summary>
        public static bool writing = false;

        /// <summary>
        /// bool indicating that a file read or write operation has been cancelled. This is used as a short circuit to avoid communication errors.
        /// </summary>
        public static bool cancel = false;

        /// <summary>
        /// bool indicating to handle UI closing events for open child windows
        /// </summary>
        public static bool close_child = false;

        /// <summary>
        /// bool indicating that the connected terminal has an SD card installed
        /// </summary>
        public static bool SD_installed = false;

        /// <summary>
        /// bool indicating that the PDX log check has already been performed once this instance is established
        /// </summary>
        public static bool pdxChecked = false; 

        /// <summary>
        /// name of the file holding the connection settings between the tool and terminal. Lives in the <paramref name="appdata"/> folder
        /// </summary>
        public const string connection_file = "connection.xml";

        /// <summary>
        /// static <paramref name="BindingData"/> object to allow communication between the tool's main window and modal child windows
        /// </summary>
        public static BindingData bd = new BindingData(); 

        BackgroundWorker backgroundWorker_wait = new BackgroundWorker();
        BackgroundWorker backgroundWorker_fileOperation = new BackgroundWorker();
        VariableAccess va = new VariableAccess("192.168.0.1", 1701);
        public MainWindow()
        {
            this.DataContext = this;

            // Center this window on the screen
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            InitializeComponent();

            // Prevent a second instance of this tool from being opened
            System.Diagnostics.Process[] pname = System.Diagnostics.Process.GetProcessesByName(
                System.Diagnostics.Process.GetCurrentProcess().ProcessName);
            // GetProcessesByName includes this process, so more than one match means another
            // process with the same name is already running.
            if (pname.Length > 1) // If this tool is already running, exit this instance
            {
                MessageBox.Show(rm.GetString("AnotherInstance"), rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Hand);
                // Exits before the configuration folder, bindings and workers are set up.
                Environment.Exit(0);
            }

            // Get the configuration directory and create it if it does not already exist
            appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Synerex Alnolor\\File Transfer Tool\\";
            if (!Directory.Exists(appdata))
            {
                Directory.CreateDirectory(appdata);
            }

            // Load a user-defined language setting if it exists
            if(File.Exists(appdata + "language"))
            {
                StreamReader file = new StreamReader(appdata + "language");
                // The file holds two lines, the language code and then the combo box index, in the
                // order ChangeLanguage writes them.
                language = file.ReadLine();
                // The index is stored on the second line. When it differs from the current
                // selection, the SelectionChanged handler reassigns language from the index, so
                // the index wins over the code read above. Because loaded is still false, that
                // handler does not call ChangeLanguage, and the explicit call below applies it
                // once.
                comboBox_language.SelectedIndex = Convert.ToInt32(file.ReadLine());
                file.Close();
                ChangeLanguage();
            }

            Bind();

            // Setup background thread to support the communication loop
            backgroundWorker_wait.DoWork += new DoWorkEventHandler(backgroundWorker_wait_DoWork);
            backgroundWorker_wait.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_wait_RunWorkerCompleted);
            backgroundWorker_wait.WorkerSupportsCancellation = true;

            // Setup background thread to support file read/write and progress display
            backgroundWorker_fileOperation.DoWork += new DoWorkEventHandler(backgroundWorker_fileOperation_DoWork);
            backgroundWorker_fileOperation.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_fileOperation_ProgressChanged);
            backgroundWorker_fileOperation.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_fileOperation_RunWorkerCompleted);
            backgroundWorker_fileOperation.WorkerReportsProgress = true;

            // Set last so that SelectionChanged events raised while the window is being built,
            // including the SelectedIndex values set in XAML and the restore above, skip
            // ChangeLanguage.
            loaded = true;
        }

        /// <summary>
        /// Bind controls to the BindingData singleton <paramref name="bd"/> to simplify communication between windows
        /// </summary>
        private void Bind()
        {
            // Bind TX indicator image to its representation in the BindingData object
            Binding b_tx = new Binding("Image_tx");
            // Each status element is bound one way to a property of bd, so assigning that property
            // updates the control.
            b_tx.Source = bd;
            b_tx.Mode = BindingMode.OneWay;
            b_tx.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            image_led_tx.SetBinding(System.Windows.Controls.Image.SourceProperty, b_tx);

            // Bind RX indicator image to its representation in the BindingData object
            Binding b_rx = new Binding("Image_rx");
            b_rx.Source = bd;
            b_rx.Mode = BindingMode.OneWay;
            b_rx.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            image_led_rx.SetBinding(System.Windows.Controls.Image.SourceProperty, b_rx);

            // Bind Cancel/Exit button label to indicate where the button is active and the appropriate action is "Cancel", or is not active and the label should show "Exit"
            Binding b_exit = new Binding("Exit_button_label");
            b_exit.Source = bd;
            b_exit.Mode = BindingMode.OneWay;
            b_exit.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            ribbonButton_exit.SetBinding(RibbonButton.LabelProperty, b_exit);

            // Bind operation status bar label to its representation in the BindingData object
            Binding b_operation = new Binding("Operation_label");
            b_operation.Source = bd;
            b_operation.Mode = BindingMode.OneWay;
            b_operation.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            label_operation.SetBinding(System.Windows.Controls.Label.ContentProperty, b_operation);

            // Bind connection status bar label to its representation in the BindingData object
            Binding b_connection = new Binding("Connection_label");
            b_connection.Source = bd;
            b_connection.Mode = BindingMode.OneWay;
            b_connection.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            label_connection.SetBinding(System.Windows.Controls.Label.ContentProperty, b_connection);
        }
    #region Event Handlers
        /// <summary>
        /// Handle Click events on the help button by launching the local copy of the user guide that corresponds to <paramref name="language"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_help_Click(object sender, RoutedEventArgs e)
        {
            try {
                // Process.Start opens each guide with its associated program, looking up the
                // relative name from the current working directory. A missing file or a missing
                // handler raises the Win32Exception caught below.
                switch (language)
                {
                    case "en":
                        System.Diagnostics.Process.Start("64089969_R02_IND246_FTT_UG_EN.pdf");
                        break;
                    case "de":
                        System.Diagnostics.Process.Start("30129636_R02_IND246_FTT_UG_DE.pdf");
                        break;
                    case "it":
                        System.Diagnostics.Process.Start("30129637_R02_IND246_FTT_UG_IT.pdf");
                        break;
                    case "es":
                        System.Diagnostics.Process.Start("64089970_R02_IND246_FTT_UG_ES.pdf");
                        break;
                    case "fr":
                        System.Diagnostics.Process.Start("64089971_R02_IND246_FTT_UG_FR.pdf");
                        break;
                    // Default to English for all other values of <paramref name="language"/>
                    default:
                        System.Diagnostics.Process.Start("64089969_R02_IND246_FTT_UG_EN.pdf");
                        break;
                }
            }
            catch (Win32Exception) { MessageBox.Show(rm.GetString("Error"), rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Hand); }
        }

        /// <summary>
        /// Handle Click events on the info button by launching the About modal window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_info_Click(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.Owner = this;
            about.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            about.Show();
        }

        /// <summary>
        /// Handle Click events on the Connection button by creating a new <paramref name="Connection"/> object and launching the SettingsWindow modal
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ribbonButton_connection_Click(object sender, RoutedEventArgs e)
        {
            if (va.IsConnected())
            {
                // Disconnect and reset the VariableAccess object to default parameters so that the menu always opens with default setup values
                va.Disconnect();
                // Because va is replaced with a fresh, unconnected object, the next connect in the
                // workers or the file drop-down reloads the saved connection file instead of
                // reusing the old link.
                va = new VariableAccess("192.168.0.1", 1701);
            }
            Connection settings_window = new Connection();
            settings_window.Owner = this;
            settings_window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            settings_window.Show();
        }

        /// <summary>
        /// Handle click events on the Cancel/Exit button, cancelling <paramref name="backgroundWorker_fileOperation"/> and <paramref name="backgroundWorker_wait"/> if the operation <paramref name="reading"/> or <paramref name="writing"/> is in place, or closing this window if either are completed successfully or the user decides to exit immediately
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ribbonButton_exit_Click(object sender, RoutedEventArgs e)
        {
            if (ribbonButton_exit.Label == rm.GetString("Cancel"))
            {
                cancel = true;
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Handle click events on the Write to Terminal button by starting the background thread and creating a new <paramref name="Write"/> object before launching the Write dialog modal window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ribbonButton_write_Click(object sender, RoutedEventArgs e)
        {
            close_child = false;
            // Restart the background worker that connects to the terminal and checks for an installed SD card
            if (backgroundWorker_wait.IsBusy)
            {
                backgroundWorker_wait.CancelAsync();
            }
            // IsBusy turns false only when the completion callback runs on this UI thread, so
            // right after CancelAsync this check fails. The restart then comes from the Cancelled
            // branch of backgroundWorker_wait_RunWorkerCompleted. This branch starts the worker
            // only when it was already idle.
            if (!backgroundWorker_wait.IsBusy)
            {
                backgroundWorker_wait.RunWorkerAsync();
            }

            // The wait worker is restarted before this check, so it connects and checks the SD
            // card even when no file is selected and no dialog opens.
            if (selected_file == "")
            {
                MessageBox.Show(rm.GetString("PleaseSelectAFileToWrite"), rm.GetString("NoFileSelected"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            Write write_window = new Write();
            write_window.Owner = this;
            write_window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            write_window.Show();
        }

        /// <summary>
        /// Handle click events on the Read from Terminal button by starting the background thread and creating a new <paramref name="Read"/> object before launching the Read dialog modal window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ribbonButton_read_Click(object sender, RoutedEventArgs e)
        {
            close_child = false;
            // Restart the background worker that connects to the terminal and checks for an installed SD card
            if (backgroundWorker_wait.IsBusy)
            {
                backgroundWorker_wait.CancelAsync();
            }
            // Same pattern as the write handler: a running wait worker is cancelled here and
            // restarted by its own completion handler, while an idle one is started directly.
            if (!backgroundWorker_wait.IsBusy)
            {
                backgroundWorker_wait.RunWorkerAsync();
            }

            if (selected_file == "")
            {
                MessageBox.Show(rm.GetString("PleaseSelectAFileToWrite"), rm.GetString("NoFileSelected"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            Read read_window = new Read();
            read_window.Owner = this;
            read_window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            read_window.Show();
        }

        /// <summary>
        /// Handle SelectionChanged events for the main window's combo box. When the combo box has a new item selected, this handler configures the read and write buttons and sets the string <paramref name="selected_file"/> accordingly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_file_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Cases follow the order of the ComboBoxItems in comboBox_file, so reordering the XAML
            // items means reordering these cases. Tables can be read and written, while the Alibi,
            // transaction and PDX log files are read-only. Index 0 clears selected_file, which the
            // read and write handlers treat as no selection.
            switch (comboBox_file.SelectedIndex)
            {
                case 0: // No selected file
                    selected_file = "";
                    button_read.IsEnabled = false;
                    button_write.IsEnabled = false;
                    break;
                case 1: // Alibi File
                    selected_file = "alibi.csv";
                    button_read.IsEnabled = true;
                    button_write.IsEnabled = false;
                    break;
                case 2: // Vehicle Transaction File
                    selected_file = "trans.csv";
                    button_read.IsEnabled = true;
                    button_write.IsEnabled = false;
                   break;
                case 3: // Permanent ID Table
                    selected_file = "perm_id.csv";
                    button_read.IsEnabled = true;
                    button_write.IsEnabled = true;
                    break;
                case 4: // Target Table
                    selected_file = "target.csv";
                    button_read.IsEnabled = true;
                    button_write.IsEnabled = true;
                    break;
                case 5: // Counting ID Table
                    selected_file = "count.csv";
                    button_read.IsEnabled = true;
                    button_write.IsEnabled = true;
                    break;
                case 6: // PDX Error Log
                    selected_file = "errlog.csv";
                    button_read.IsEnabled = true;
                    button_write.IsEnabled = false;
                    break;
                case 7: // PDX Performance Log
                    selected_file = "perflog.csv";
                    button_read.IsEnabled = true;
                    button_write.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Handle SelectionChanged events for the language switching combo box and call <paramref name="ChangeLanguage"/> to update all visible UI elements with the new language
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_language_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Cases follow the order of the items in comboBox_language. An index outside 0 to 5
            // leaves language unchanged. The codes must match the ones handled in ChangeLanguage.
            switch (comboBox_language.SelectedIndex)
            {
                case 0: // English
                    language = "en";
                    break;
                case 1: // French
                    language = "fr";
                    break;
                case 2: // German
                    language = "de";
                    break;
                case 3: // Italian
                    language = "it";
                    break;
                case 4: // Spanish
                    language = "es";
                    break;
                case 5: // Chinese
                    language = "cn";
                    break;
            }
            // Before loaded is true, only the language code is updated, and the constructor calls
            // ChangeLanguage itself.
            if(loaded)
            {
                ChangeLanguage();
            }
        }

        /// <summary>
        /// Called when <paramref name="language"/> is changed so that the matching ResourceManager is selected, the UI text is updated and the setting is saved
        /// </summary>
        private void ChangeLanguage()
        {
            // A code not listed here keeps the previous ResourceManager, so a language file with
            // an unknown code leaves the UI in the language it had before.
            switch (language)
            {
                case "en":
                    rm = en.ResourceManager;
                    break;
                case "fr":
                    rm = fr.ResourceManager;
                    break;
                case "de":
                    rm = de.ResourceManager;
                    break;
                case "it":
                    rm = it.ResourceManager;
                    break;
                case "es":
                    rm = es.ResourceManager;
                    break;
                case "cn":
                    rm = cn.ResourceManager;
                    break;
            }

            // Update each UI element with a new value from the updated string resource file

            label_language.Content = rm.GetString("Language");
            
            cbi_en.Content = rm.GetString("English");
            cbi_fr.Content = rm.GetString("French");
            cbi_de.Content = rm.GetString("German");
            cbi_it.Content = rm.GetString("Italian");
            cbi_es.Content = rm.GetString("Spanish");
            cbi_cn.Content = rm.GetString("Chinese");

            cbi_file_alibi.Content = rm.GetString("Alibi");
            cbi_file_count.Content = rm.GetString("CountingIDTable");
            cbi_file_none.Content = rm.GetString("None");
            cbi_file_permID.Content = rm.GetString("PermanentIDTable");
            cbi_file_target.Content = rm.GetString("TargetTable");
            cbi_file_vehicle.Content = rm.GetString("VehicleTransaction");
            cbi_file_pdxperformance.Content = rm.GetString("PDXPerformanceLog");
            cbi_file_pdxerror.Content = rm.GetString("PDXErrorLog");

            label_select_file.Content = rm.GetString("SelectFileToTransfer");
            label_progress.Content = rm.GetString("Progress");
            
            HomeTab.Header = rm.GetString("Home");
            group_read.Header = rm.GetString("ReadFromTerminal");
            group_write.Header = rm.GetString("WriteToTerminal");
            group_connection.Header = rm.GetString("Connection");
            group_exit.Header = rm.GetString("Exit");

            ribbonButton_connection.Label = rm.GetString("Settings");
            bd.Exit_button_label = rm.GetString("Exit");
            
            // The status text depends on whether the terminal is currently connected.
            if(!va.IsConnected()) { bd.Operation_label = rm.GetString("Ready"); }
            else { bd.Operation_label = rm.GetString("Connected"); }

            // Save the language setting to the user specified configuration directory for future startups
            StreamWriter sw = new StreamWriter(appdata + "language");
            sw.WriteLine(language);
            sw.WriteLine(comboBox_language.SelectedIndex);
            sw.Close();
        }

        /// <summary>
        /// When the write (PC to Terminal) button is enabled or disabled, its image updates to reflect its state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_write_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The XAML starts both images in their desaturated form. This handler swaps in the
            // image that matches the button's state each time IsEnabled changes, loading it from
            // the FTT assembly resources.
            BitmapImage bmp = new BitmapImage();
            if(button_write.IsEnabled)
            {
                bmp.BeginInit();
                bmp.UriSource = new Uri(@"pack://application:,,,/FTT;component/PC%20to%20terminal%20active.png");
                bmp.EndInit();
            }
            else
            {
                bmp.BeginInit();
                bmp.UriSource = new Uri(@"pack://application:,,,/FTT;component/PC%20to%20terminal%20desat.png");
                bmp.EndInit();
            }
            image_write.Source = bmp;
        }

        /// <summary>
        /// When the read (Terminal to PC) button is enabled or disabled, its image updates to reflect its state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_read_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            BitmapImage bmp = new BitmapImage();
            if (button_read.IsEnabled)
            {
                bmp.BeginInit();
                bmp.UriSource = new Uri(@"pack://application:,,,/FTT;component/Terminal%20to%20PC%20active.png");
                bmp.EndInit();
            }
            else
            {
                bmp.BeginInit();
                bmp.UriSource = new Uri(@"pack://application:,,,/FTT;component/Terminal%20to%20PC%20desat.png");
                bmp.EndInit();
            }
            image_read.Source = bmp;
        }
        #endregion

        #region Background Workers
        /// <summary>
        /// Attempt to connect to the previously used or default connection settings and check once whether an SD card is installed on the terminal. Then wait, polling every 50 milliseconds, until a read or write begins or the worker is cancelled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_wait_DoWork(object sender, DoWorkEventArgs e)
        {
            // When no settings file exists, or its Mode is neither "ethernet" nor "serial", va
            // keeps its current parameters, which are the default endpoint unless an earlier
            // connect replaced them. Connect is attempted in every case.
            if (!va.IsConnected())
            {
                if (File.Exists(appdata + connection_file))
                {
                    Connection_Settings settings = Connection.DeserializeSettings(appdata + connection_file);
                    if(settings.Mode == "ethernet")
                    {
                        va = new VariableAccess(settings.IP, settings.TcpPort);
                    }
                    else if (settings.Mode == "serial")
                    {
                        va = new VariableAccess(settings.ComPort, settings.Baud, int.Parse(settings.Data), settings.HandShake, settings.Parity, settings.Stop);
                    }
                }
                va.Connect();
            }
            if(va.IsConnected())
            {
                // SD_installed is updated only when connected. Otherwise it keeps its previous
                // value.
                SD_installed = va.CheckSD(); // Check to see if the SD card is installed
            }
            // This class only ever sets reading and writing to false, so the loop ends on
            // cancellation or when those public static flags are set to true from outside this
            // class. A run that begins while either flag is already true passes straight through
            // and triggers a transfer.
            while(!reading && !writing && !backgroundWorker_wait.CancellationPending) // Wait until a read or write begins or the worker is cancelled
            {
                Thread.Sleep(50);
            }
            if (backgroundWorker_wait.CancellationPending)
            {
                // Marking the run as cancelled sends it down the restart branch in
                // backgroundWorker_wait_RunWorkerCompleted.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// On completion of the wait loop in <paramref name="backgroundWorker_wait"/>, this handler locks the file selection UI and starts the file read or write operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_wait_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled) // Keep running until we are told to stop
            {
                // BackgroundWorker clears IsBusy and CancellationPending before it raises
                // RunWorkerCompleted, so restarting from inside this handler is allowed and the
                // new run starts with no cancellation pending. Only a run that ended because
                // reading or writing became true falls through to start the transfer.
                backgroundWorker_wait.RunWorkerAsync();
                return;
            }
            // The file selection and both buttons are locked before the transfer starts, so
            // selected_file cannot change while the worker threads read it.
            label_select_file.IsEnabled = false;
            label_progress.Visibility = Visibility.Visible;
            progressBar.Visibility = Visibility.Visible;
            button_read.IsEnabled = false;
            button_write.IsEnabled = false;
            comboBox_file.IsEnabled = false;
            backgroundWorker_fileOperation.RunWorkerAsync();
            // If both flags are set, reading takes precedence here, matching the order of the
            // checks in the file operation worker.
            if (reading)
            {
                bd.Operation_label = rm.GetString("ReadingFromTerminal");
            }
            else if(writing)
            {
                bd.Operation_label = rm.GetString("WritingToTerminal");
            }
        }

        /// <summary>
        /// Check to see if there is a previous configuration settings file and then use it to connect to a terminal, otherwise use the default settings. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_fileOperation_DoWork(object sender, DoWorkEventArgs e)
        {
            // Connects the same way as the wait worker. The wait worker may have connected
            // already, in which case this block is skipped.
            if (!va.IsConnected())
            {
                if (File.Exists(appdata + connection_file))
                {
                    Connection_Settings settings = Connection.DeserializeSettings(appdata + connection_file);
                    if (settings.Mode == "ethernet")
                    {
                        va = new VariableAccess(settings.IP, settings.TcpPort);
                    }
                    else if (settings.Mode == "serial")
                    {
                        va = new VariableAccess(settings.ComPort, settings.Baud, int.Parse(settings.Data), settings.HandShake, settings.Parity, settings.Stop);
                    }
                }
                va.Connect();
            }
            if (va.IsConnected())
            {
                if (reading)
                {
                    Thread thread_readFile = new Thread(va.ReadFile);
                    // As a background thread it does not keep the process alive once the window
                    // has closed.
                    thread_readFile.IsBackground = true;
                    // The thread argument is one string with "\n" between two names, source first:
                    // for a read that is the terminal file then the local path, and for a write
                    // (below) the local path then the terminal file.
                    thread_readFile.Start(selected_file + "\n" + local_file);
                }
                else if (writing)
                {
                    Thread thread_writeFile = new Thread(va.WriteFile);
                    thread_writeFile.IsBackground = true;
                    thread_writeFile.Start(local_file + "\n" + selected_file);
                }
                while (reading || writing)
                {
                    // Progress is checked before the sleep and again after reporting. The success
                    // branch runs only when Progress reaches exactly 100 during that sleep. A
                    // value already at 100 or more here ends the loop without the success message
                    // or the clear prompt.
                    if (va.Progress >= 100)
                    {
                        break;
                    }
                    Thread.Sleep(10);
                    // ProgressBar runs from 0 to 100, so Progress is passed through as a
                    // percentage.
                    backgroundWorker_fileOperation.ReportProgress(va.Progress);
                    // Clearing both flags ends this loop on its next test and keeps a later wait
                    // cycle from starting another transfer straight away.
                    if (va.Progress == 100) // Cease communications at the end of a successful file read or write
                    {
                        reading = false;
                        writing = false;
                        MessageBox.Show(rm.GetString("FileTransferredSuccessfully"), rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        // Only the Alibi and Vehicle Transaction files offer the clear prompt, and
                        // these file names must match the ones assigned in
                        // comboBox_file_SelectionChanged.
                        if (selected_file == "alibi.csv" || selected_file == "trans.csv") // If the user has read the Alibi or Vehicle Transaction File, do they want to clear it after a successful read?
                        {
                            if (MessageBox.Show(rm.GetString("ClearFile"), rm.GetString("FileTransferTool"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                // The connection is re-established from the saved settings before
                                // clearing, in case it dropped during the transfer.
                                if (!va.IsConnected())
                                {
                                    if (File.Exists(appdata + connection_file))
                                    {
                                        Connection_Settings settings = Connection.DeserializeSettings(appdata + connection_file);
                                        if (settings.Mode == "ethernet")
                                        {
                                            va = new VariableAccess(settings.IP, settings.TcpPort);
                                        }
                                        else if (settings.Mode == "serial")
                                        {
                                            va = new VariableAccess(settings.ComPort, settings.Baud, int.Parse(settings.Data), settings.HandShake, settings.Parity, settings.Stop);
                                        }
                                    }
                                    va.Connect();
                                }
                                va.ClearFile(selected_file);
                            }
                        }
                    }
                }
            }
            else
            {
                // Without a connection no transfer starts. The flags are cleared so the next wait
                // worker run does not see a pending read or write and start the file operation
                // again at once.
                reading = false;
                writing = false;
            }
        }

        /// <summary>
        /// Handle the progress bar and connection label in the UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_fileOperation_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
            // While disconnected, the connection label keeps its last text.
            if (va.IsConnected())
            {
                bd.Connection_label = va.Connection;
            }
        }

        /// <summary>
        /// Restore UI elements to their default states at the end of a read or write operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_fileOperation_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            label_select_file.IsEnabled = true;
            label_progress.Visibility = Visibility.Hidden;
            progressBar.Visibility = Visibility.Hidden;
            // Both buttons were disabled when the transfer started, so the selection handler is
            // re-run to restore their state for the current file. It does not use sender or e, so
            // nulls are accepted.
            comboBox_file_SelectionChanged(null, null);
            comboBox_file.IsEnabled = true;
            // A failure inside the worker, such as an unreadable connection file, is shown.
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
            if (va.IsConnected())
            {
                bd.Operation_label = rm.GetString("Connected");
            }
            else
            {
                bd.Operation_label = rm.GetString("Ready");
            }
        }
        #endregion

        private void RibbonWindow_Closing(object sender, CancelEventArgs e)
        {
            // Clearing the flags ends the transfer loop in backgroundWorker_fileOperation_DoWork
            // if a read or write is still in progress when the window closes.
            reading = false;
            writing = false;
        }

        private void comboBox_file_DropDownOpened(object sender, EventArgs e)
        {
            // pdxChecked is set only after a check made while connected, so a failed connection is
            // retried the next time the list is opened. The connect attempt runs on the UI thread.
            if (!pdxChecked)
            {
                if (!va.IsConnected())
                {
                    if (File.Exists(appdata + connection_file)) // Connect to the terminal based on the user's previous connection settings
                    {
                        Connection_Settings settings = Connection.DeserializeSettings(appdata + connection_file);
                        if (settings.Mode == "ethernet")
                        {
                            va = new VariableAccess(settings.IP, settings.TcpPort);
                        }
                        else if (settings.Mode == "serial")
                        {
                            va = new VariableAccess(settings.ComPort, settings.Baud, int.Parse(settings.Data), settings.HandShake, settings.Parity, settings.Stop);
                        }
                    }
                    va.Connect();
                }
                if (va.IsConnected())
                {
                    // The PDX result is stored on the shared BindingData so other windows can read
                    // it.
                    bd.PDX = va.CheckPDX();
                    pdxChecked = true;
                }
            }
        }
    }
}
