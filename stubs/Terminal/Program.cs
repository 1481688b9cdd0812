// Stand-in for the weighing terminal, a device that this project does not rebuild. It answers the
// tool's line protocol over TCP on 127.0.0.1 (or over a serial port) and keeps the terminal's
// tables and logs as CSV files in a folder, so that the tool can read, write and clear them
// without a terminal. Every answer is computed from those files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Terminal
{
    class Program
    {
        const string ACK = "\u0006";
        const string NAK = "\u0015";
        const string CAN = "\u0018";
        const string EOT = "\u0004";
        static readonly string[] file_names = { "alibi.csv", "trans.csv", "perm_id.csv", "target.csv", "count.csv", "errlog.csv", "perflog.csv" };
        static readonly object file_lock = new object();
        static string folder;
        static bool no_sd;
        static bool pdx;

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Terminal <folder> [port | --serial COMx] [--no-sd] [--pdx]");
                return 2;
            }
            folder = args[0];
            no_sd = args.Contains("--no-sd");
            pdx = args.Contains("--pdx");
            Directory.CreateDirectory(folder);
            foreach (string name in file_names)
            {
                if (!File.Exists(Path.Combine(folder, name)))
                    File.WriteAllText(Path.Combine(folder, name), "");
            }

            int serial_at = Array.IndexOf(args, "--serial");
            if (serial_at > 0)
            {
                // 9600 baud, no parity, 8 data bits, 1 stop bit: the tool's default serial settings.
                SerialPort serial = new SerialPort(args[serial_at + 1]);
                serial.Open();
                Console.WriteLine("serving on " + serial.PortName);
                Serve(serial.BaseStream);
                return 0;
            }
            int port = args.Length > 1 && !args[1].StartsWith("--") ? int.Parse(args[1]) : 1701;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            while (true)
            {
                // The tool connects anew for each operation.
                TcpClient client = listener.AcceptTcpClient();
                Thread session = new Thread(() => { using (client) Serve(client.GetStream()); });
                session.IsBackground = true;
                session.Start();
            }
        }

        static void Serve(Stream stream)
        {
            StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
            StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
            writer.NewLine = "\r\n";
            writer.AutoFlush = true;
            Action<string> send = line => { Console.WriteLine("> " + Show(line)); writer.WriteLine(line); };
            try
            {
                string line;
                while ((line = Receive(reader)) != null)
                {
                    string[] words = line.Split(new char[] { ' ' }, 2);
                    string name = words.Length > 1 ? words[1].Split('^')[0] : "";
                    switch (words[0])
                    {
                        case "LOGON":
                        case "LOGOF":
                        case "W046":
                        case "W052":
                            send(ACK);
                            break;
                        case "R028": // working mode: 0 is master
                            send("R028 0");
                            break;
                        case "R029": // SD card: 1 is installed
                            send(no_sd ? "R029 0" : "R029 1");
                            break;
                        case "R024": // part number, PDX or not
                            send(pdx ? "R024 30065264" : "R024 72257764");
                            break;
                        case "RF":
                        case "WF":
                        case "C":
                            if (!file_names.Contains(name))
                                send("Invalid file name");
                            else if (words[0] == "RF")
                                SendFile(reader, send, name);
                            else if (words[0] == "WF")
                                ReceiveFile(reader, send, name);
                            else
                            {
                                lock (file_lock) File.WriteAllText(Path.Combine(folder, name), "");
                                send(ACK);
                            }
                            break;
                        default:
                            send(NAK);
                            break;
                    }
                }
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message);
            }
            Console.WriteLine("connection closed");
        }

        /// <summary>
        /// RF: the header with the line count, then on each ACK the next record with its checksum,
        /// on NAK the same record again, and EOT after the last one. Anything else ends it.
        /// </summary>
        static void SendFile(StreamReader reader, Action<string> send, string name)
        {
            string[] records;
            lock (file_lock) records = File.ReadAllLines(Path.Combine(folder, name));
            send("RF " + name + "^" + records.Length);
            int next = 0;
            string line;
            while ((line = Receive(reader)) != null)
            {
                if (line == ACK && next == records.Length)
                {
                    send(EOT);
                    return;
                }
                if (line == ACK)
                    next++;
                else if (line != NAK || next == 0)
                    return;
                send(records[next - 1] + "," + Checksum(records[next - 1]));
            }
        }

        /// <summary>
        /// WF: keeps each record whose checksum matches (ACK, else NAK) and replaces the file with
        /// them on EOT. CAN, LOGOF or a closed connection leaves the file as it was.
        /// </summary>
        static void ReceiveFile(StreamReader reader, Action<string> send, string name)
        {
            send(ACK);
            List<string> kept = new List<string>();
            string line;
            while ((line = Receive(reader)) != null && line != CAN)
            {
                if (line == EOT)
                {
                    lock (file_lock) File.WriteAllLines(Path.Combine(folder, name), kept);
                    return;
                }
                if (line == "LOGOF")
                {
                    send(ACK);
                    return;
                }
                int comma = line.LastIndexOf(',');
                if (comma >= 0 && line.Substring(comma + 1) == Checksum(line.Substring(0, comma)))
                {
                    kept.Add(line.Substring(0, comma));
                    send(ACK);
                }
                else
                    send(NAK);
            }
        }

        /// <summary>
        /// The sum of the record's bytes (UTF-16, as the tool counts them) less CR, LF, comma and
        /// double quote, negated and masked to 7 bits, as two hex digits.
        /// </summary>
        static string Checksum(string record)
        {
            int sum = 0;
            foreach (byte b in Encoding.Unicode.GetBytes(record))
            {
                if (b != '\r' && b != '\n' && b != ',' && b != '"')
                    sum += b;
            }
            return (-sum & 0x7F).ToString("X2");
        }

        static string Receive(StreamReader reader)
        {
            string line = reader.ReadLine();
            if (line != null)
                Console.WriteLine("< " + Show(line));
            return line;
        }

        static string Show(string line)
        {
            return line.Replace(ACK, "<ACK>").Replace(NAK, "<NAK>").Replace(CAN, "<CAN>").Replace(EOT, "<EOT>");
        }
    }
}
