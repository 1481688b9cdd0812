namespace IND246_File_Transfer_Tool
{
    /// <summary>
    /// The connection settings that the Connection window saves to MainWindow.connection_file.
    /// Mode is "ethernet" or "serial"; the serial strings are the ones VariableAccess switches on.
    /// </summary>
    public class Connection_Settings
    {
        public string Mode { get; set; }
        public string IP { get; set; }
        public int TcpPort { get; set; }
        public string ComPort { get; set; }
        public int Baud { get; set; }
        public string Data { get; set; }
        public string HandShake { get; set; }
        public string Parity { get; set; }
        public string Stop { get; set; }
    }
}
