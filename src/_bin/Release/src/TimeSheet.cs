/*
 * Holds one time-sheet row as six string cells and a frame count. Cells 0 to 5 can be read by
 * position through the indexer, and their header text comes from a static name table. ReadOnly
 * marks Frame as not editable for anything that reads component metadata.
 */
using System.ComponentModel;

namespace TimeSheetFiler
{
    /// <summary>
    /// タイムシートの1行 (A～E, BG の動画番号とフレーム)
    /// </summary>
    public class TimeSheet
    {
        /// <summary>
        /// The order must match the indexer's cases 0 to 5. Entry 6 names Frame, which the indexer
        /// does not return.
        /// </summary>
        private static readonly string[] ColumnNames = { "A", "B", "C", "D", "E", "BG", "Frame" };

        public string A { get; set; }
        public string B { get; set; }
        public string C { get; set; }
        public string D { get; set; }
        public string E { get; set; }
        public string BG { get; set; }
        [ReadOnly(true)]
        public int Frame { get; set; }

        public string this[int columnIndex]
        {
            get
            {
                switch (columnIndex)
                {
                    case 0: return A;
                    case 1: return B;
                    case 2: return C;
                    case 3: return D;
                    case 4: return E;
                    case 5: return BG;
                    // Any index outside 0 to 5, including 6 for Frame, yields "-" instead of
                    // throwing.
                    default: return "-";
                }
            }
        }

        public static string GetColumnName(int columnIndex)
        {
            // Unlike the indexer, an index outside 0 to 6 throws IndexOutOfRangeException here.
            return ColumnNames[columnIndex];
        }
    }
}
