/*
 * Tests VariableAccess's record checksum and the connection string built by its serial
 * constructor.
 */
using IND246_File_Transfer_Tool;
using Xunit;

namespace FTT.Tests
{
    public class VariableAccessTests
    {
        [Theory]
        [InlineData("AB")]
        [InlineData("A\r\n,\"B")] // CR, LF, comma and double quote add nothing
        public void Checksum(string record)
        {
            VariableAccess va = new VariableAccess("localhost", 1701);
            // 0x7D fits "AB" as UTF-16 bytes: 0x41 + 0x42 = 131, and -131 masked to 7 bits is 125.
            Assert.Equal(0x7D, va.Checksum(record));
        }

        [Theory]
        [InlineData("Even", "2", "COM1:9600,E,8,2")]
        [InlineData("Mark", "1.5", "COM1:9600,M,8,1.5")]
        [InlineData("Odd", "1", "COM1:9600,O,8,1")]
        [InlineData("Space", "1", "COM1:9600,S,8,1")]
        [InlineData("Parity", "3", "COM1:9600,N,8,1")] // unknown strings fall back to N and 1
        public void SerialConnection(string parity, string stop, string expected)
        {
            // The expected form is port:baud, parity letter, data bits, stop bits.
            VariableAccess va = new VariableAccess("COM1", 9600, 8, "None", parity, stop);
            Assert.Equal(expected, va.Connection);
        }
    }
}
