/*
 * Validates the lines of three comma-separated record formats: permissive ID, concealment target
 * and counting. Each format has three checks: one for the record count, one for the column count
 * and one for field lengths and numeric fields. The record limits depend on the shared static
 * flags MainWindow.bd.PDX and MainWindow.SD_installed. The field checks index columns directly, so
 * run the column-count check on the same list first, or a short line throws
 * IndexOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;

namespace IND246_File_Transfer_Tool
{
    static class DataIntegrity
    {
        #region Permissive ID file checking functions
        /// <summary>
        /// With PDX set, up to 99 records pass with SD installed and 49 without, so 60 rows pass
        /// only with SD. Without PDX, every count up to 99, even zero, passes only when SD is
        /// installed.
        /// </summary>
        public static bool PermIDCheckMaxNumOfRecords(List<string> file)
        {
            int rows = file.Count;
            if (MainWindow.bd.PDX)
            {
                if (rows > 99)
                    return false;
                else if (rows > 49 && !MainWindow.SD_installed)
                    return false;
                else return true;
            }
            else
            {
                if (rows > 99)
                    return false;
                if (!MainWindow.SD_installed)
                    return false;
                else return true;
            }
        }

        public static bool PermIDCheckNumOfFields(List<string> file)
        {
            string[] cols;

            // Stops at the first bad line; an empty list passes.
            foreach (string values in file)
            {
                // Splits on every comma, so a quoted value that contains a comma adds a column and
                // the line fails.
                cols = values.Split(',');

                if (cols.Length != 8) return false;
            }
            return true;
        }

        public static bool PermIDCheckEachField(List<string> file)
        {
            string[] cols;
            foreach (string values in file)
            {
                // Quotes are removed before splitting, so "Smith" counts as 5 characters, not 7;
                // the target and counting checks keep quotes.
                cols = values.Replace("\"", string.Empty).Split(',');

                if (cols[0].Length > 16) return false; //length of name over 16

                if (cols[1].Length > 20) return false;

                // The length limit counts the raw characters, so "-1.5" uses 4 of the 10 allowed.
                if (cols[2].Length > 10 || !isNumeric(cols[2])) return false;

                if (cols[3].Length > 3) return false;

                if (cols[4].Length > 20) return false;

                if (cols[5].Length > 7 || !isNumeric(cols[5])) return false;

                if (cols[6].Length > 1) return false;

                if (cols[7].Length > 11 || !isNumeric(cols[7])) return false;
            }
            return true;
        }
        #endregion

        #region Concealment target file checking functions
        /// <summary>
        /// Up to 25 records with SD installed and 10 without, so 15 rows fail unless SD_installed
        /// is true.
        /// </summary>
        public static bool TargetCheckMaxNumOfRecords(List<string> file)
        {
            int rows = file.Count;
            if (rows > 25) return false;
            if (rows > 10 && !MainWindow.SD_installed) return false;

            return true;
        }

        public static bool TargetCheckNumOfFields(List<string> file)
        {
            string[] cols;

            foreach (string values in file)
            {
                cols = values.Split(',');

                if (cols.Length != 8) return false;
            }
            return true;
        }

        public static bool TargetCheckEachField(List<string> file)
        {
            string[] cols;
            foreach (string values in file)
            {
                cols = values.Split(',');

                if (cols[0].Length > 16) return false; //length of name over 16

                if (cols[1].Length > 20) return false;

                if (cols[2].Length > 10 || !isNumeric(cols[2])) return false;

                if (cols[3].Length > 3) return false;

                if (cols[4].Length > 9 || !isNumeric(cols[4])) return false;

                if (cols[5].Length > 9 || !isNumeric(cols[5])) return false;

                if (cols[6].Length > 7 || !isNumeric(cols[6])) return false;

                if (cols[7].Length > 11 || !isNumeric(cols[7])) return false;
            }
            return true;
        }
        #endregion

        #region Counting file checking functions
        /// <summary>
        /// Up to 99 records with SD installed and 10 without.
        /// </summary>
        public static bool CountingCheckMaxNumOfRecords(List<string> file)
        {
            int rows = file.Count;
            if (rows > 99) return false;

            if (rows > 10 && !MainWindow.SD_installed) return false;
            else return true;
        }

        public static bool CountingCheckNumOfFields(List<string> file)
        {
            string[] cols;

            foreach (string values in file)
            {
                cols = values.Split(',');

                // Counting lines need exactly 7 columns, one fewer than the other two formats.
                if (cols.Length != 7) return false;
            }
            return true;
        }

        public static bool CountingCheckEachField(List<string> file)
        {
            string[] cols;
            foreach (string values in file)
            {
                cols = values.Split(',');

                // The first column must be numeric and at most two characters, such as "07".
                if (cols[0].Length > 2 || !isNumeric(cols[0])) return false;

                if (cols[1].Length > 20) return false; //Line FieldName exceeds 20 characters

                if (cols[2].Length > 10 || !isNumeric(cols[2])) return false;

                if (cols[3].Length > 3) return false;

                if (cols[4].Length > 10 || !isNumeric(cols[4])) return false;

                if (cols[5].Length > 7 || !isNumeric(cols[5])) return false;

                if (cols[6].Length > 11 || !isNumeric(cols[6])) return false;
            }
            return true;
        }
        #endregion
       
        private static bool isNumeric(string input)
        {
            double x;
            // double.TryParse uses the current culture and accepts signs, decimal points and
            // exponents, so "1e3" passes; an empty field fails.
            return double.TryParse(input, out x);
        }
    }
}
