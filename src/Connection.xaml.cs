/*
 * Lets the user choose an Ethernet or serial connection and stores it as XML at MainWindow.appdata
 * plus MainWindow.connection_file. The constructor localizes every label, fills the option lists,
 * then loads the saved file if there is one, else fixed defaults, into the controls. The Save
 * button builds a new Connection_Settings from the controls and serializes it to the same path,
 * which DeserializeSettings reads back. Every text comes from MainWindow.rm, so it must be set
 * before this window is built.
 */
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Xml.Serialization;

namespace IND246_File_Transfer_Tool
{
    /// <summary>
    /// Interaction logic for Connection.xaml
    /// </summary>
    public partial class Connection : Window
    {
        public Connection()
        {
            InitializeComponent();
            Title = MainWindow.rm.GetString("Connection");
            radioButton_ethernet.Content = MainWindow.rm.GetString("Ethernet");
            radioButton_serial.Content = MainWindow.rm.GetString("Serial");
            label_ip.Content = MainWindow.rm.GetString("IPAddress");
            label_tcp_port.Content = MainWindow.rm.GetString("TcpPort");
            label_com_port.Content = MainWindow.rm.GetString("ComPort");
            label_baud.Content = MainWindow.rm.GetString("BaudRate");
            label_data.Content = MainWindow.rm.GetString("DataBits");
            label_parity.Content = MainWindow.rm.GetString("Parity");
            label_stop.Content = MainWindow.rm.GetString("StopBits");
            label_handshake.Content = MainWindow.rm.GetString("Handshake");
            button_esc.Content = MainWindow.rm.GetString("Esc");
            button_save.Content = MainWindow.rm.GetString("Save");
            // The option strings are the ones the serial constructor of VariableAccess switches on.
            comboBox_com_port.ItemsSource = SerialPort.GetPortNames();
            // The items are strings, so the saved int baud is turned back into a string to select
            // one and parsed again on save.
            comboBox_baud.ItemsSource = new string[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" };
            comboBox_data.ItemsSource = new string[] { "7", "8" };
            comboBox_parity.ItemsSource = new string[] { "None", "Even", "Odd", "Mark", "Space" };
            comboBox_stop.ItemsSource = new string[] { "1", "1.5", "2" };
            comboBox_handshake.ItemsSource = new string[] { "None", "Xon / Xoff", "Hardware" };

            // Show the saved settings, else the defaults that MainWindow connects with.
            Connection_Settings settings = new Connection_Settings { Mode = "ethernet", IP = "192.168.0.1", TcpPort = 1701,
                ComPort = "COM1", Baud = 9600, Data = "8", Parity = "None", Stop = "1", HandShake = "None" };
            // A saved file replaces all the defaults at once; an element missing from the XML
            // leaves its property at the type's default (null or 0), not the value set above.
            if (File.Exists(MainWindow.appdata + MainWindow.connection_file))
                settings = DeserializeSettings(MainWindow.appdata + MainWindow.connection_file);
            // Only the exact string "serial" checks the serial button.
            radioButton_serial.IsChecked = settings.Mode == "serial";
            textBox_ip.Text = settings.IP;
            textBox_tcp_port.Text = settings.TcpPort.ToString();
            comboBox_com_port.Text = settings.ComPort;
            // SelectedItem matches by string equality, so Baud 9600 selects "9600"; a value absent
            // from a list selects nothing.
            comboBox_baud.SelectedItem = settings.Baud.ToString();
            comboBox_data.SelectedItem = settings.Data;
            comboBox_parity.SelectedItem = settings.Parity;
            comboBox_stop.SelectedItem = settings.Stop;
            comboBox_handshake.SelectedItem = settings.HandShake;
        }

        /// <summary>
        /// Reads the settings that button_save_Click wrote.
        /// </summary>
        public static Connection_Settings DeserializeSettings(string path)
        {
            // Uses the same type that the Save button writes, so the element names match.
            XmlSerializer serializer = new XmlSerializer(typeof(Connection_Settings));
            // The reader is disposed after Deserialize, which frees the file for a later save;
            // malformed XML throws InvalidOperationException to the caller.
            using (StreamReader file = new StreamReader(path))
            {
                return (Connection_Settings)serializer.Deserialize(file);
            }
        }

        //METHODS
        private void button_esc_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            int tcp_port;
            // A TCP port that is not an integer stops the save with the localized error box and
            // keeps the window open.
            if (!int.TryParse(textBox_tcp_port.Text, out tcp_port))
            {
                MessageBox.Show(MainWindow.rm.GetString("Error"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            Connection_Settings settings = new Connection_Settings();
            // IsChecked is a nullable bool, so null is saved as ethernet.
            settings.Mode = radioButton_serial.IsChecked == true ? "serial" : "ethernet";
            settings.IP = textBox_ip.Text;
            settings.TcpPort = tcp_port;
            settings.ComPort = comboBox_com_port.Text;
            // Each cast relies on the items being the strings set in the constructor.
            settings.Baud = int.Parse((string)comboBox_baud.SelectedItem);
            settings.Data = (string)comboBox_data.SelectedItem;
            settings.Parity = (string)comboBox_parity.SelectedItem;
            settings.Stop = (string)comboBox_stop.SelectedItem;
            settings.HandShake = (string)comboBox_handshake.SelectedItem;
            XmlSerializer serializer = new XmlSerializer(typeof(Connection_Settings));
            // StreamWriter replaces any earlier file, and the using flushes the XML before the
            // window closes.
            using (StreamWriter file = new StreamWriter(MainWindow.appdata + MainWindow.connection_file))
            {
                serializer.Serialize(file, settings);
            }
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Returns focus to the owning window; Owner must be set by whoever opens this window,
            // since a null Owner throws here.
            Owner.Focus();
        }
    }
}
