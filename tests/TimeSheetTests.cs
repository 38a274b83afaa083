/*
 * Checks that the property list reported for TimeSheet matches GetColumnName and the indexer, both
 * in names and in read-only flags. It also checks that a list of rows survives an XmlSerializer
 * round trip with its cell strings, unset cells and frame numbers intact.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TimeSheetFiler;
using Xunit;

public class TimeSheetTests
{
    /// <summary>
    /// Puts distinct values in every cell, among them "|", "-", an empty string and a nonzero
    /// Frame, so that mismatched columns would show.
    /// </summary>
    private static TimeSheet Row() =>
        new TimeSheet { A = "001", B = "|", C = "-", D = "002", E = "", BG = "003", Frame = 5 };

    [Fact]
    public void GridColumnsMatchColumnNamesAndIndexer()
    {
        PropertyDescriptorCollection columns = TypeDescriptor.GetProperties(typeof(TimeSheet));
        // Seven expected names means the indexer does not appear among the reported columns.
        Assert.Equal(new[] { "A", "B", "C", "D", "E", "BG", "Frame" }, columns.Cast<PropertyDescriptor>().Select(c => c.Name));
        Assert.Equal(new[] { false, false, false, false, false, false, true }, columns.Cast<PropertyDescriptor>().Select(c => c.IsReadOnly));

        TimeSheet row = Row();
        for (int columnIndex = 0; columnIndex < 6; columnIndex++)
        {
            Assert.Equal(columns[columnIndex].Name, TimeSheet.GetColumnName(columnIndex));
            Assert.Equal(columns[columnIndex].GetValue(row), row[columnIndex]);
        }
        Assert.Equal("Frame", TimeSheet.GetColumnName(6));
        // Index 6 has a column name, but the indexer falls back to "-" for it.
        Assert.Equal("-", row[6]);
    }

    [Fact]
    public void XmlRoundTripKeepsEveryField()
    {
        XmlSerializer serializer = new XmlSerializer(typeof(List<TimeSheet>));
        StringWriter writer = new StringWriter();
        serializer.Serialize(writer, new List<TimeSheet> { Row(), new TimeSheet { A = "-", Frame = 1 } });

        List<TimeSheet> read = (List<TimeSheet>)serializer.Deserialize(new StringReader(writer.ToString()));

        Assert.Equal(2, read.Count);
        TimeSheet expected = Row();
        for (int columnIndex = 0; columnIndex < 6; columnIndex++)
        {
            Assert.Equal(expected[columnIndex], read[0][columnIndex]);
        }
        Assert.Equal(5, read[0].Frame);
        Assert.Equal("-", read[1].A);
        // B was never set on the second row, so it is not written out and reads back as null.
        Assert.Null(read[1].B);
        Assert.Equal(1, read[1].Frame);
    }
}
