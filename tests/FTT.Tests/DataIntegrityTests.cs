/*
 * Tests DataIntegrity's field-count and per-field checks for the permanent ID, target and counting
 * tables, each given a one-record list. Each table gets a count theory, a full record against the
 * same record with its last field dropped, and a field theory, a valid record against records with
 * a field that is too long, not a number or empty.
 */
using System.Collections.Generic;
using IND246_File_Transfer_Tool;
using Xunit;

namespace FTT.Tests
{
    /// <summary>
    /// The field rules that Write's Start button checks a table against before it is written.
    /// </summary>
    public class DataIntegrityTests
    {
        /// <summary>
        /// Wraps one record as a one-line file, the list form every check takes.
        /// </summary>
        private static List<string> File(string record)
        {
            return new List<string> { record };
        }

        /// <summary>
        /// Eight fields pass and seven fail.
        /// </summary>
        [Theory]
        [InlineData("\"TRUCK 1\",\"ACME\",1000,kg,\"GRAVEL\",50,A,12345", true)]
        [InlineData("\"TRUCK 1\",\"ACME\",1000,kg,\"GRAVEL\",50,A", false)]
        public void PermIDFieldCount(string record, bool expected)
        {
            Assert.Equal(expected, DataIntegrity.PermIDCheckNumOfFields(File(record)));
        }

        [Theory]
        [InlineData("\"TRUCK 1\",\"ACME\",1000,kg,\"GRAVEL\",50,A,12345", true)]
        [InlineData("\"ABCDEFGHIJKLMNOP\",\"ACME\",1000,kg,\"GRAVEL\",50,A,12345", true)] // 16 inside the quotes
        [InlineData("\"ABCDEFGHIJKLMNOPQ\",\"ACME\",1000,kg,\"GRAVEL\",50,A,12345", false)] // name too long
        [InlineData("\"TRUCK 1\",\"ACME\",ten,kg,\"GRAVEL\",50,A,12345", false)] // not a number
        [InlineData("\"TRUCK 1\",\"ACME\",1000,kg,\"GRAVEL\",50,A,", false)] // empty number
        public void PermIDFields(string record, bool expected)
        {
            Assert.Equal(expected, DataIntegrity.PermIDCheckEachField(File(record)));
        }

        /// <summary>
        /// Eight fields pass and seven fail, as for the permanent ID table.
        /// </summary>
        [Theory]
        [InlineData("SAND,\"PILE 2\",500,kg,100,200,5,42", true)]
        [InlineData("SAND,\"PILE 2\",500,kg,100,200,5", false)]
        public void TargetFieldCount(string record, bool expected)
        {
            Assert.Equal(expected, DataIntegrity.TargetCheckNumOfFields(File(record)));
        }

        /// <summary>
        /// The same sixteen-letter quoted name that the permanent ID check accepts fails here,
        /// since the quotes count toward the length.
        /// </summary>
        [Theory]
        [InlineData("SAND,\"PILE 2\",500,kg,100,200,5,42", true)]
        [InlineData("\"ABCDEFGHIJKLMNOP\",\"PILE 2\",500,kg,100,200,5,42", false)] // quotes count here
        [InlineData("SAND,\"PILE 2\",500,kg,1000000000,200,5,42", false)] // number too long
        [InlineData("SAND,\"PILE 2\",500,kg,100,x,5,42", false)] // not a number
        [InlineData("SAND,\"PILE 2\",500,kg,100,200,,42", false)] // empty number
        public void TargetFields(string record, bool expected)
        {
            Assert.Equal(expected, DataIntegrity.TargetCheckEachField(File(record)));
        }

        /// <summary>
        /// For this table seven fields pass and six fail.
        /// </summary>
        [Theory]
        [InlineData("7,\"BOLTS\",250,pcs,10,3,99", true)]
        [InlineData("7,\"BOLTS\",250,pcs,10,3", false)]
        public void CountingFieldCount(string record, bool expected)
        {
            Assert.Equal(expected, DataIntegrity.CountingCheckNumOfFields(File(record)));
        }

        /// <summary>
        /// A one-digit ID passes while the three-digit 100 fails, and a quoted name of 21
        /// characters fails.
        /// </summary>
        [Theory]
        [InlineData("7,\"BOLTS\",250,pcs,10,3,99", true)]
        [InlineData("100,\"BOLTS\",250,pcs,10,3,99", false)] // ID too long
        [InlineData("7,\"A FIELD NAME OF 21 C\",250,pcs,10,3,99", false)] // name too long
        [InlineData("A,\"BOLTS\",250,pcs,10,3,99", false)] // not a number
        [InlineData("7,\"BOLTS\",,pcs,10,3,99", false)] // empty number
        public void CountingFields(string record, bool expected)
        {
            Assert.Equal(expected, DataIntegrity.CountingCheckEachField(File(record)));
        }
    }
}
