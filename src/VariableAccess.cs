/*
 * Talks to a terminal over a serial port or a TCP socket, using text commands that end in CR LF
 * and replies built from control characters. One of the two constructors fixes the mode, and
 * Connect opens the link. ClearFile, ReadFile, WriteFile, CheckSD and CheckPDX each start with
 * LogOn and send their commands through Write and Read. They then run LogOff and, over ethernet,
 * Disconnect. The three file operations also need CheckWorkingMode to report master. Records move
 * one at a time, each carrying a two-digit hex checksum, with ACK, NAK resend and CAN cancel, and
 * progress is shown through Progress. Status labels and the cancel, reading, writing and
 * close_child flags are shared through static members of MainWindow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.IO.Ports;
using System.IO;
using System.Windows;

namespace IND246_File_Transfer_Tool
{
    class VariableAccess
    {
        //ASCII control characters
        private const string ACK = "\u0006";
        /// <summary>
        /// NAK asks the terminal to resend a record whose checksum failed; as the reply to a
        /// command or transfer it counts as a refusal.
        /// </summary>
        private const string NAK = "\u0015";
        /// <summary>
        /// CAN ends a transfer from either side, sent on a user cancel or after the third bad
        /// checksum in a row.
        /// </summary>
        private const string CAN = "\u0018";
        /// <summary>
        /// EOT follows the last record of a transfer in both directions.
        /// </summary>
        private const string EOT = "\u0004";
        /// <summary>
        /// Every command written here ends with CR then LF, and Connect sets the same pair as the
        /// serial NewLine.
        /// </summary>
        private const string CR = "\r";
        private const string LF = "\n";
        
        //Communication mode can be "serial" or "ethernet"
        private string communication_mode;
        
        //Greenlink variables
        private SerialPort serial;
        /// <summary>
        /// Serial settings are kept from the constructor until Connect builds the SerialPort;
        /// Connection also formats them for display.
        /// </summary>
        private string port_name;
        private int baud;
        private int data;
        private Handshake handshake;
        private Parity parity;
        private StopBits stop_bits;

        //Ethernet variables
        private Socket socket;
        /// <summary>
        /// Host and TCP port are reused by every Connect; the socket is replaced on each attempt
        /// and set to null by Disconnect.
        /// </summary>
        private string host;
        private int ip_port;
        /// <summary>
        /// Percentage from 0 to 100 of records moved so far; ReadFile and WriteFile reset it to 0
        /// when they finish.
        /// </summary>
        private int progress;

        //Read-only variables
        public string Connection
        {
            get
            {
                // Ethernet shows only the host, while any mode other than the two known ones gives
                // an empty string.
                if (communication_mode == "ethernet")
                    return host;
                if (communication_mode == "serial")
                {
                    string par_temp = "", stop_temp = "";
                    switch (parity)
                    {
                        case Parity.Even:
                            par_temp = "E";
                            break;
                        case Parity.Mark:
                            par_temp = "M";
                            break;
                        case Parity.None:
                            par_temp = "N";
                            break;
                        case Parity.Odd:
                            par_temp = "O";
                            break;
                        case Parity.Space:
                            par_temp = "S";
                            break;
                    }
                    switch (stop_bits)
                    {
                        case StopBits.None:
                            stop_temp = "0";
                            break;
                        case StopBits.One:
                            stop_temp = "1";
                            break;
                        case StopBits.OnePointFive:
                            stop_temp = "1.5";
                            break;
                        case StopBits.Two:
                            stop_temp = "2";
                            break;
                    }
                    // For port COM1, 9600 baud, no parity, 8 data bits and one stop bit, this
                    // gives "COM1:9600,N,8,1".
                    return port_name + ":" + baud + "," + par_temp
                        + "," + data + "," + stop_temp;
                }
                return "";
            }
        }
        public int Progress { get { return progress; } }

        //Constructor for Serial connection
        public VariableAccess(string _port_name, int _baud, int _data,
            string _handshake, string _parity, string _stop_bits)
        {
            port_name = _port_name;
            baud = _baud;
            data = _data;
            // The handshake, parity and stop-bit texts arrive as display strings; unrecognised
            // text falls back to None, None and One, and "Hardware" selects RequestToSend.
            switch (_handshake)
            {
                case "None":
                    handshake = Handshake.None;
                    break;
                case "Xon / Xoff":
                    handshake = Handshake.XOnXOff;
                    break;
                case "Hardware":
                    handshake = Handshake.RequestToSend;
                    break;
                default:
                    handshake = Handshake.None;
                    break;
            }
            switch (_parity)
            {
                case "None":
                    parity = Parity.None;
                    break;
                case "Even":
                    parity = Parity.Even;
                    break;
                case "Odd":
                    parity = Parity.Odd;
                    break;
                case "Mark":
                    parity = Parity.Mark;
                    break;
                case "Space":
                    parity = Parity.Space;
                    break;
                default:
                    parity = Parity.None;
                    break;
            }
            // Only "1", "1.5" and "2" are recognised, so "0" or any other text becomes one stop
            // bit.
            switch (_stop_bits)
            {
                case "1":
                    stop_bits = StopBits.One;
                    break;
                case "1.5":
                    stop_bits = StopBits.OnePointFive;
                    break;
                case "2":
                    stop_bits = StopBits.Two;
                    break;
                default:
                    stop_bits = StopBits.One;
                    break;
            }
            communication_mode = "serial";
        }

        //Constructor for Ethernet connection
        public VariableAccess(string _host, int _ip_port)
        {
            // No connection is made here; Connect must be called before any operation.
            host = _host;
            ip_port = _ip_port;
            communication_mode = "ethernet";
            Console.Write("\r\n");
        }

        ///
        /// <b>Description:</b>
        /// Try to connect with selected mode of connection and port
        /// 
        public void Connect()
        {
            //Keep trying to create a socket or start a serial port until
            //the connection has been established, and break if it takes
            //too long.
            for (int i = 0; i < 3 && !IsConnected(); i++)
            {
                // IsConnected in the loop condition ends the loop after a serial Open succeeds,
                // while the ethernet branch leaves with break. Before the first attempt the socket
                // is null, so IsConnected fails inside its catch and returns false.
                if (communication_mode == "ethernet")
                {
                    try
                    {
                        // A new IPv4 TCP socket is created on every attempt, and Connect resolves
                        // the host text as a name or an address.
                        socket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork,
                        System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                        socket.Connect(host, ip_port);
                        break;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        // A failed attempt's socket is closed before the next attempt replaces it.
                        socket?.Close();
                    }
                }
                else if (communication_mode == "serial")
                {
                    try
                    {
                        // The 2000 ms ReadTimeout makes a silent terminal raise TimeoutException
                        // in Read. NewLine set to CR LF lets ReadLine split on the terminal's line
                        // ends.
                        serial = new SerialPort(port_name, baud, parity, data, stop_bits);
                        serial.Handshake = handshake;
                        serial.NewLine = CR + LF;
                        serial.ReadTimeout = 2000;
                        serial.Open();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                }
            }
            // After three failed attempts the user is warned and the connection label is cleared.
            // close_child is set, which the Write window's timer polls so it can close itself.
            if (!IsConnected())
            {
                MessageBox.Show(MainWindow.rm.GetString("NoResponse"), MainWindow.rm.GetString("FileTransferTool"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                MainWindow.bd.Connection_label = "";
                MainWindow.close_child = true;
            }
        }

        /// <summary>
        /// Check Working mode setting on IND246 terminal
        /// </summary>
        /// <returns>true if MASTER, false if SLAVE</returns>
        public bool CheckWorkingMode()
        {
            // Sends the mode query without logging on, so callers run LogOn first.
            Write("R028\r\n");
            string mode = Read();
            bool is_master = false;
            try
            {
                // The reply's second space-separated token is taken with CR and LF stripped; for
                // example "R028 1\r\n" gives "1", which means not master. A reply with no space
                // throws IndexOutOfRangeException, and the method returns false.
                switch (mode.Split(' ')[1].Replace("\r", "").Replace("\n", ""))
                {
                    case "0":
                        is_master = true;
                        break;
                    case "1":
                        is_master = false;
                        break;
                    // For this value W052 1 is written, and the result is master only if the
                    // terminal answers with ACK. Any token other than 0, 1 or 2 leaves false.
                    case "2":
                        Write("W052 1\r\n");
                        mode = Read();
                        if (mode.Contains(ACK))
                        {
                            is_master = true;
                        }
                        break;
                }
            }
            catch (IndexOutOfRangeException)
            {
                return false;
            }
            return is_master;
        }

        /// <summary>
        /// Try to detect if an SD card is available
        /// </summary>
        /// <returns>true if SD card is present and assumes the slot number: [1]</returns>
        public bool CheckSD()
        {
            bool sd_card = false;
            // When log on fails, nothing is sent and false is returned.
            if (LogOn() == 0)
            {
                // W046 1 is sent before polling and W046 0 after it; each reply is read only to
                // keep commands and replies in step.
                Write("W046 1\r\n");
                string response = Read();
                try
                {
                    bool loop = false;
                    // The loop repeats while R029 answers "10". An unrecognised token keeps the
                    // previous loop value, so it ends the loop on the first pass but repeats after
                    // a "10". For example, "10", then "10", then "1" gives true after three
                    // queries.
                    do
                    {
                        Write("R029\r\n");
                        response = Read();
                        switch (response.Split(' ')[1].Replace("\r", "").Replace("\n", ""))
                        {
                            case "0":
                                loop = false;
                                sd_card = false;
                                break;
                            case "1":
                                loop = false;
                                sd_card = true;
                                break;
                            case "10":
                                loop = true;
                                break;
                            case "255":
                                loop = false;
                                sd_card = false;
                                break;
                            default:
                                break;
                        }
                    } while (loop);

                }
                catch (IndexOutOfRangeException)
                {
                    sd_card = false;
                }
                Write("W046 0\r\n");
                response = Read();
                // Over ethernet Disconnect sets the socket to null, so the next operation needs
                // Connect again, while a serial port stays open.
                LogOff();
                if (communication_mode == "ethernet")
                    Disconnect();
            }
            return sd_card;
        }

        public bool CheckPDX()
        {
            bool pdx_file = false;
            if(LogOn() == 0)
            {
                try
                {
                    Write("R024\r\n");
                    string response = Read();
                    // The first eight characters of the second token are matched against two fixed
                    // groups of codes. The second group gives true, and the first group or any
                    // other code gives false.
                    switch (response.Split(' ')[1].Substring(0, 8))
                    {
                        case "72257764":
                        case "72257761":
                        case "72257762":
                        case "72257763":
                            pdx_file = false;
                            break;
                        case "30065264":
                        case "30065262":
                        case "30065263":
                            pdx_file = true;
                            break;
                    }
                }
                // A reply with no second token, or one shorter than eight characters, counts as
                // not PDX.
                catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentOutOfRangeException)
                {
                    pdx_file = false;
                }
                LogOff();
                if (communication_mode == "ethernet")
                    Disconnect();
            }
            return pdx_file;
        }

        /// <summary>
        /// Close connection with a terminal
        /// </summary>
        public void Disconnect()
        {
            if(communication_mode == "ethernet")
            {
                try
                {
                    // Shutdown, Close and nulling run in order inside one try. An exception is
                    // only printed, and the labels below are still reset.
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    socket = null;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            else if(communication_mode == "serial")
                serial.Close();
            // Both modes reset the operation label to Ready and clear the connection label.
            MainWindow.bd.Operation_label = MainWindow.rm.GetString("Ready");
            MainWindow.bd.Connection_label = "";
        }

        /// <summary>
        /// Verify if PC is communicating with a terminal
        /// </summary>
        /// <returns> true if a terminal is found:</returns>
        public bool IsConnected()
        {
            if(communication_mode == "ethernet")
            {
                try
                {
                    // Poll waits up to 1000 microseconds. A socket that is readable yet has no
                    // bytes available has been closed by the peer, so it counts as disconnected. A
                    // null or disposed socket throws, and the catch also reports false.
                    bool readable = socket.Poll(1000, SelectMode.SelectRead);
                    bool no_data = (socket.Available == 0);
                    if (readable && no_data)
                    {
                        MainWindow.bd.Connection_label = "";
                        return false;
                    }
                    else
                        return true;
                }
                catch
                {
                    MainWindow.bd.Connection_label = "";
                    return false;
                }
            }
            else if(communication_mode == "serial")
            {
                // Serial counts as connected only while the port object exists and is open; every
                // false result also clears the connection label.
                if(serial != null)
                    return serial.IsOpen;
                MainWindow.bd.Connection_label = "";
                return false;
            }
            MainWindow.bd.Connection_label = "";
            return false;
        }

        /// <summary>
        /// Login to IND246 terminal
        /// </summary>
        /// <returns> 
        /// 0 means PC logged in
        /// -1 means PC not logged in
        /// 1 means unexpected response </returns>
        private int LogOn()
        {
            // Bytes left in the serial buffer are discarded, so a stale reply is not read as the
            // answer to LOGON.
            if (communication_mode == "serial")
                serial.ReadExisting();
            Write("LOGON\r\n");
            string response = Read();
            if (response.Contains(ACK))
            {
                // After ACK it waits 500 ms and checks the link again; a dropped link is rebuilt
                // with Disconnect and Connect, and 0 is returned only if that works.
                System.Threading.Thread.Sleep(500);
                if (!IsConnected())
                {
                    Disconnect();
                    Connect();
                }
                if (IsConnected())
                    return 0;
                return -1;
            }
            else if (response.Contains(NAK))
                return -1;
            else
                return 1;
        }

        /// <summary>
        /// Logoff current terminal
        /// </summary>
        /// <returns> 
        /// 0 means PC logged off
        /// -1 means PC not logged off
        /// 1 means unexpected response </returns>
        private int LogOff()
        {
            Write("LOGOF\r\n");
            string response = Read();
            // Uses the same reply tests as LogOn, but no caller here checks the result.
            if (response.Contains(ACK))
                return 0;
            else if (response.Contains(NAK))
                return -1;
            else
                return 1;
        }

        ///
        /// <b>Description:</b>
        /// Calculates the checksum of a record given a string (sum of all the ACSCII values 
        /// of characters in the string then 2's complement the calculation, then mask against 
        /// 0x7F and finally convert into ASCII)
        /// 
        /// <b>Arguments:</b>
        /// <code>string</code> formatted strings representing records
        /// 
        /// return:
        /// byte value of the checksum
        public byte Checksum(string record)
        {
            // Encoding.Unicode gives two bytes per character, and for ASCII text the second byte
            // is zero, so it adds nothing to the sum.
            byte[] bytes = Encoding.Unicode.GetBytes(record);
            Console.WriteLine();
            return Checksum(bytes);
        }

        ///
        /// <b>Description:</b>
        /// Overloaded method the calculates the checksum of a record of bytes
        /// 
        /// <b>Arguments:</b>
        /// <code>byte[]</code> array of bytes
        /// 
        /// return:
        /// byte value of the checksum
        public byte Checksum(byte[] bytes)
        {
            // Byte addition wraps modulo 256. For "AB" the sum is 0x41 + 0x42 = 0x83; its
            // complement is 0x7C, plus one is 0x7D, and masking keeps 0x7D, which ReadFile and
            // WriteFile format as "7D".
            byte sum = 0;
            foreach (byte b in bytes)
            {
                //checksum should not contain CR, LF, comma, and double-quote
                if (b != 13 && b != 10 && b != 44 && b != 34)
                    sum += b;
            }
            byte check = (byte)~sum;
            check = (byte)(check + 1);
            check = (byte)(check & 0x7F);
            return check;
        }

        ///<summary>
        /// Delete all records in a file on a IND246 terminal. File name should be in lower-case with extension. Example File: "cpass.csv".
        ///</summary>
        ///<param name="file_terminal">File name in string.</param>
        public void ClearFile(string file_terminal)
        {
            // Success, refusal and "Invalid file name" each show a message, while any other reply
            // shows nothing. When the terminal is not master the file is left untouched and no
            // message appears.
            if (LogOn() == 0)
            {
                if (CheckWorkingMode())
                {
                    Write("C " + file_terminal + "\r\n");
                    string response = Read();
                    if (response.Contains(ACK))
                        MessageBox.Show(MainWindow.rm.GetString("ClearFileSuccess"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    else if (response.Contains(NAK))
                        MessageBox.Show(MainWindow.rm.GetString("ClearFileFailure"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    else if (response.Contains("Invalid file name"))
                        MessageBox.Show(MainWindow.rm.GetString("InvalidFileName"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                LogOff();
                if(communication_mode == "ethernet")
                    Disconnect();
            }
            else
                MessageBox.Show(MainWindow.rm.GetString("TerminalLoginFail"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public void ReadFile(object filelines)
        {
            // The object argument fits ParameterizedThreadStart and must hold the terminal file
            // name, a '\n', then the local path.
            string[] lines = ((string)filelines).Split('\n');
            ReadFile(lines[0], lines[1]);
        }

        ///
        /// <b>Description:</b>
        /// Read an entire file on a IND246 terminal, verify checksum and creates a <code>.csv</code> file containing all the records.
        /// 
        /// <b>Arguments:</b>
        /// <code>string</code>(1) file name to be read on the IND246 terminal (e.g. <code>cpass.csv</code>)
        /// <code>string</code>(2) file path to write the <code>.csv</code> file on the PC (e.g. <code>C:\PMCSVFiles\cpass.csv</code>)
        /// 
        public void ReadFile(string file_terminal, string file_local)
        {
            MainWindow.bd.Exit_button_label = MainWindow.rm.GetString("Cancel");
            // A failed log on still reaches the clean-up at the end, which restores the Exit label
            // and clears cancel and reading.
            if (LogOn() == 0)
            {
                if (CheckWorkingMode())
                {
                    Write("RF " + file_terminal + "\r\n");
                    string response = Read();
                    int record_count = 0;
                    List<string> str_list = new List<string>();
                    if (response.Contains("Invalid mode"))
                        MessageBox.Show(MainWindow.rm.GetString("InvalidMode"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    else if (response.Contains("Invalid file name"))
                        MessageBox.Show(MainWindow.rm.GetString("InvalidFileName"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    else if (response.Contains("RF " + file_terminal + "^"))
                    {
                        // Text after the '^' is parsed as the record count, and Convert.ToInt32
                        // allows the trailing CR LF, so "RF cpass.csv^25\r\n" gives 25. ACK then
                        // asks for the first record.
                        record_count = System.Convert.ToInt32(response.Split('^')[1]);
                        Write(ACK + CR + LF);
                    }
                    //When EOT is received, means transfer is complete. Otherwise keep reading lines
                    int line_count = 0;
                    int resend_count = 0;
                    // EOT, CAN or NAK directly after a comma are treated as field data, not as end
                    // of transfer, cancel or refusal. The loop also ends on user cancel or on the
                    // third bad checksum in a row, and does not start after an invalid reply.
                    while (!response.Contains("Invalid mode") && !response.Contains("Invalid file name")
                        && (!response.Contains(EOT) || response.Contains("," + EOT))
                        && (!response.Contains(CAN) || response.Contains("," + CAN))
                        && (!response.Contains(NAK) || response.Contains("," + NAK))
                        && !MainWindow.cancel && resend_count < 3)
                    {
                        response = Read();
                        Console.WriteLine(response);
                        // An empty reply (a timeout or a socket error) ends the transfer.
                        if (response == "")
                            break;
                        if (!response.Contains(EOT) || response.Contains("," + EOT))
                        {
                            if (!response.Contains(CAN) || response.Contains("," + CAN))
                            {
                                if (!response.Contains(NAK) || response.Contains("," + NAK))
                                {
                                    //if data ends with empty string, response will not contain empty field at end ==> add one
                                    string[] str_temp;
                                    // When the reply contains ",,\r", that is collapsed to ",\r"
                                    // before splitting, and a comma is then put back before the CR
                                    // of the last element.
                                    if (response.Contains(",,\r"))
                                    {
                                        str_temp = response.Replace(",,\r", ",\r").Split(',');
                                        str_temp[str_temp.Length - 1] = str_temp[str_temp.Length - 1].Replace("\r", ",\r");
                                    }
                                    else
                                        str_temp = response.Split(',');
                                    // Every element but the last is joined back with commas and
                                    // the final comma is removed. For "a,b,7D\r\n" the data is
                                    // "a,b" and the expected checksum is "7D".
                                    string data = "";
                                    for (int i = 0; i < str_temp.Length; i++)
                                    {
                                        if (i != (str_temp.Length - 1))
                                            data += str_temp[i] + ",";
                                    }
                                    data = data.Remove(data.Length - 1);
                                    string checksum = Checksum(data).ToString("X2");
                                    Console.WriteLine(checksum);

                                    // The two hex digits are compared as text against the
                                    // uppercase "X2" form, so lowercase digits from the terminal
                                    // would not match.
                                    if (checksum == str_temp[str_temp.Length - 1][0].ToString()
                                        + str_temp[str_temp.Length - 1][1].ToString())
                                    {
                                        line_count++;
                                        if (record_count != 0)
                                            this.progress = (line_count * 100) / record_count;
                                        str_list.Add(data);
                                        if (!MainWindow.cancel)
                                        {
                                            Write(ACK + CR + LF);
                                            // resend_count is reset only after an accepted record,
                                            // so three bad checksums must come in a row to end the
                                            // transfer.
                                            resend_count = 0;
                                        }
                                        else
                                            Write(CAN + CR + LF);
                                    }
                                    else
                                    {
                                        // On the third failure CAN is sent in place of NAK, and
                                        // the loop condition then stops reading.
                                        resend_count++;
                                        if (!MainWindow.cancel && resend_count < 3)
                                            Write(NAK + CR + LF);
                                        else
                                            Write(CAN + CR + LF);
                                    }
                                }
                            }
                        }
                    }
                    // The local file is written only when a real EOT ends the loop, and an empty
                    // transfer shows NoRecords rather than creating a file.
                    if(response.Contains(EOT) && !response.Contains("," + EOT))
                    {
                        try
                        {
                            if (str_list.Count != 0)
                                System.IO.File.WriteAllLines(file_local, str_list);
                            else
                                MessageBox.Show(MainWindow.rm.GetString("NoRecords"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK);
                        }
                        catch (IOException e)
                        {
                            MessageBox.Show(e.ToString(), "IO Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    else if (response.Contains(CAN) && !response.Contains("," + CAN)
                        || response.Contains(NAK) && !response.Contains("," + NAK))
                        MessageBox.Show(MainWindow.rm.GetString("TerminalCanceled"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK);
                    else if (resend_count >= 3)
                        MessageBox.Show(MainWindow.rm.GetString("ChecksumFailure"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK);
                    // Progress is held at 100 for half a second before it goes back to 0.
                    if(progress == 100)
                        System.Threading.Thread.Sleep(500);
                    progress = 0;
                }
                else
                    MessageBox.Show(MainWindow.rm.GetString("InvalidMode"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Hand);
                LogOff();
                if(communication_mode == "ethernet")
                    Disconnect();
            }
            else
                MessageBox.Show(MainWindow.rm.GetString("TerminalLoginFail"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
            // These resets run on every path, including a failed log on.
            MainWindow.bd.Exit_button_label = MainWindow.rm.GetString("Exit");
            MainWindow.cancel = false;
            MainWindow.reading = false;
        }

        public void WriteFile(object filelines)
        {
            // Unlike ReadFile, the packed string holds the local path first and the terminal file
            // name second.
            string[] lines = ((string)filelines).Split('\n');
            WriteFile(lines[0], lines[1]);
        }

        public void WriteFile(string file_local, string file_terminal)
        {
            MainWindow.bd.Exit_button_label = MainWindow.rm.GetString("Cancel");
            if (LogOn() == 0)
            {
                if (CheckWorkingMode())
                {
                    // The record count in the WF header is the number of lines in the local file,
                    // and each line is one record.
                    string[] lines = System.IO.File.ReadAllLines(file_local);
                    int num_rec = lines.Length;
                    Write("WF " + file_terminal + "^" + lines.Length + CR + LF);
                    string response = Read();
                    if (response.Contains("Invalid mode"))
                        MessageBox.Show(MainWindow.rm.GetString("InvalidMode"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    else if (response.Contains("Invalid file name"))
                        MessageBox.Show(MainWindow.rm.GetString("InvalidFileName"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    else
                    {
                        // NAK is tested before ACK, so a header reply containing both is treated
                        // as a refusal.
                        if (response.Contains(NAK))
                        {
                            MessageBox.Show(MainWindow.rm.GetString("TerminalRefused"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        else if (response.Contains(CAN))
                        {
                            MessageBox.Show(MainWindow.rm.GetString("TerminalCanceled"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        else if (response.Contains(ACK))
                        {
                            int resend_count;
                            int count = 0;
                            foreach (string d in lines)
                            {
                                resend_count = 0;
                                do
                                {
                                    // Each record is sent as the line, a comma, its checksum in
                                    // two hex digits, then CR LF; the line "AB" goes out as
                                    // "AB,7D\r\n". The record is resent while the reply holds NAK,
                                    // up to three sends in all.
                                    Write(d + "," + Checksum(d).ToString("X2") + CR + LF);
                                    response = Read();
                                    if (response.Contains(NAK))
                                        resend_count++;
                                }
                                while (response.Contains(NAK) && resend_count < 3);
                                if (resend_count >= 3)
                                {
                                    MessageBox.Show(MainWindow.rm.GetString("ChecksumFailure"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                                    break;
                                }
                                else if (response.Contains(CAN))
                                {
                                    MessageBox.Show(MainWindow.rm.GetString("TerminalCanceled"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                                    break;
                                }
                                // A user cancel is noticed only after the current record's reply,
                                // so at most one more record is sent.
                                if (MainWindow.cancel)
                                    break;
                                count++;
                                // num_rec is at least 1 here because the loop runs once per line,
                                // so the division cannot be by zero. A 100 ms pause follows each
                                // record.
                                this.progress = (count * 100) / num_rec;
                                System.Threading.Thread.Sleep(100);
                            }
                            // Nothing is sent unless the last reply was ACK, so not after a
                            // checksum failure; a user cancel sends CAN in place of EOT.
                            if (response.Contains(ACK))
                                Write((MainWindow.cancel ? CAN : EOT) + CR + LF);
                            // Progress is held at 100 for half a second before it goes back to 0.
                            if(progress == 100)
                                System.Threading.Thread.Sleep(500);
                            progress = 0;
                        }
                    }
                }
                else
                    MessageBox.Show(MainWindow.rm.GetString("InvalidMode"), MainWindow.rm.GetString("FileTransferTool"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                LogOff();
                if(communication_mode == "ethernet")
                    Disconnect();
            }
            else
                MessageBox.Show(MainWindow.rm.GetString("TerminalLoginFail"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
            // These resets run on every path, including a failed log on or a terminal refusal.
            MainWindow.bd.Exit_button_label = MainWindow.rm.GetString("Exit");
            MainWindow.cancel = false;
            MainWindow.writing = false;
        }

        ///
        /// <b>Description:</b>
        /// General read method. Reads a single response from a terminal
        /// 
        /// Return:
        /// String containing the characters read, with trailing null characters removed.
        ///
        private string Read()
        {
            // Any failure leaves read empty, and callers treat an empty reply as no answer.
            string read = "";
            MainWindow.bd.Image_rx_state = true;
            if(communication_mode == "ethernet")
            {
                try
                {
                    byte[] buffer = new byte[1024];
                    socket.Receive(buffer);
                    read = System.Text.Encoding.UTF8.GetString(buffer);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    MainWindow.bd.Image_rx_state = false;
                }
            }
            else if(communication_mode == "serial")
            {
                try
                {
                    // ReadLine strips the CR LF NewLine, so it is added back to make serial
                    // replies look like the raw ethernet text that ReadFile parses.
                    read = serial.ReadLine();
                    read += CR + LF;
                }
                catch (TimeoutException)
                {
                    // A timeout shows NoResponse and sets close_child, and the method returns an
                    // empty string.
                    MessageBox.Show(MainWindow.rm.GetString("NoResponse"), MainWindow.rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    MainWindow.close_child = true;
                }
            }
            // The receive indicator is on only while a read is in progress.
            MainWindow.bd.Image_rx_state = false;
            return read.Trim('\u0000');
        }

        ///
        /// <b>Description:</b>
        /// General write method. Write a single string to a terminal
        /// 
        /// <b>Arguments:</b>
        /// <code>string</code>
        /// 
        private void Write(string command)
        {
            Console.WriteLine(command + "\n");
            MainWindow.bd.Image_tx_state = true;
            if(communication_mode == "ethernet")
            {
                try
                {
                    // Ethernet sends the command as UTF-8 bytes, and a send failure is only
                    // printed.
                    socket.Send(System.Text.Encoding.UTF8.GetBytes(command));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    MainWindow.bd.Image_tx_state = false;
                }
            }
            else if(communication_mode == "serial")
                serial.Write(command);
            MainWindow.bd.Image_tx_state = false;
        }
    }
}
