using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IND246_File_Transfer_Tool
{
    /// <summary>
    /// Values shared by the main window, its child windows and the worker threads. The status bar
    /// labels, the RX/TX lights and the Exit/Cancel label are bound to them one way.
    /// </summary>
    public class BindingData : INotifyPropertyChanged
    {
        // Frozen, since the light states are set from worker threads.
        private static readonly ImageSource led_on = Led("led_on.png");
        private static readonly ImageSource led_off = Led("led_off.png");

        // MainWindow.rm is set before MainWindow.bd, so the first texts are there on a first start.
        private string exit_button_label = MainWindow.rm.GetString("Exit");
        private string operation_label = MainWindow.rm.GetString("Ready");
        private string connection_label = "";
        private bool pdx = false;
        private bool image_rx_state = false;
        private bool image_tx_state = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Exit_button_label
        {
            get { return exit_button_label; }
            set { exit_button_label = value; OnPropertyChanged("Exit_button_label"); }
        }

        public string Operation_label
        {
            get { return operation_label; }
            set { operation_label = value; OnPropertyChanged("Operation_label"); }
        }

        public string Connection_label
        {
            get { return connection_label; }
            set { connection_label = value; OnPropertyChanged("Connection_label"); }
        }

        public bool PDX
        {
            get { return pdx; }
            set { pdx = value; OnPropertyChanged("PDX"); }
        }

        public bool Image_rx_state
        {
            get { return image_rx_state; }
            set { image_rx_state = value; OnPropertyChanged("Image_rx_state"); OnPropertyChanged("Image_rx"); }
        }

        public bool Image_tx_state
        {
            get { return image_tx_state; }
            set { image_tx_state = value; OnPropertyChanged("Image_tx_state"); OnPropertyChanged("Image_tx"); }
        }

        public ImageSource Image_rx
        {
            get { return image_rx_state ? led_on : led_off; }
        }

        public ImageSource Image_tx
        {
            get { return image_tx_state ? led_on : led_off; }
        }

        private static ImageSource Led(string name)
        {
            BitmapImage bmp = new BitmapImage(new Uri(@"pack://application:,,,/FTT;component/" + name));
            bmp.Freeze();
            return bmp;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
