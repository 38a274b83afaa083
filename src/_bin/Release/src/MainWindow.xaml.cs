/*
 * Edits an animation time sheet in a DataGrid and drives an external paint window from it. Each
 * cell value resolves to a PNG in the working folder by walking up through held rows. The sheet is
 * saved as timesheet.xml in that folder and reloaded when the folder changes. When the current
 * cell changes or an edit ends, the previously opened file is saved by the external window and
 * re-cached. The new file is then placed on the clipboard and opened there through WM_COMMAND, and
 * the row's other columns are blended and sent through the ImageCache library.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Collections.Specialized;

namespace TimeSheetFiler
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Sheet file name, combined with folderPath on every save and load, so each folder keeps
        /// its own sheet.
        /// </summary>
        const string TimeSheetFileName = "timesheet.xml";
        /// <summary>
        /// Window class that FindWindow looks up to reach the external paint window; the window
        /// title is not used.
        /// </summary>
        const string TargetWindowClassName = "8bitpaintMainClass";
        /// <summary>
        /// Standard Win32 menu command message; the command ID goes in wParam and lParam is zero.
        /// </summary>
        const uint WM_COMMAND = 0x0111;
        const int IDM_NEW_FROM_CLIPBOARD = 40003;
        const int IDM_FILE_SAVE = 40004;
        /// <summary>
        /// Working folder: image files and timesheet.xml are read and written here.
        /// </summary>
        private string folderPath;
        /// <summary>
        /// Own name of the working folder, used as the prefix of every image file name built by
        /// GetCellFileName.
        /// </summary>
        private string folderName;
        /// <summary>
        /// Rows bound to TimeSheetView; replaced by a new collection on each load, never cleared in
        /// place.
        /// </summary>
        private ObservableCollection<TimeSheet> timeSheetList;
        /// <summary>
        /// Plain list copy of the rows, the shape that XmlSerializer writes and reads.
        /// </summary>
        public List<TimeSheet> tmpTimeSheetList;
        /// <summary>
        /// File last opened in the external window; starts empty and decides whether a
        /// save-and-recache is needed before opening another file.
        /// </summary>
        private string currentCellFileName;

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern IntPtr PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("ImageCache.dll")]
        private static extern IntPtr AddFile(string filename);

        [DllImport("ImageCache.dll")]
        private static extern IntPtr BlendFile(string filename);

        [DllImport("ImageCache.dll")]
        private static extern IntPtr SendFile();

        [DllImport("ImageCache.dll")]
        private static extern IntPtr ReleaseAll();

        [DllImport("ImageCache.dll")]
        private static extern IntPtr Initialize();

        public MainWindow()
        {
            InitializeComponent();

            this.folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The trailing backslash makes GetParent return the folder itself, so folderName is
            // the working folder's own name and not its parent's.
            DirectoryInfo parent = Directory.GetParent(folderPath + @"\");
            this.folderName = parent.Name;
            FolderSelectButton.Content = "📂" + this.folderPath;

            this.currentCellFileName = "";
            LoadTimeSheet();
        }

        private void TimeSheet_InitializingNewItem(object sender, InitializingNewItemEventArgs e)
        {
            if (this.timeSheetList != null && this.timeSheetList.Count > 0)
            {
                // Numbers the last row from its position, counting 1 to 24 and starting again:
                // with 25 rows, index 24 gets (24 % 24) + 1 = 1.
                this.timeSheetList[this.timeSheetList.Count - 1].Frame = (this.timeSheetList.Count - 1) % 24 + 1;
            }
        }

        private void FolderSelectButton_Click(object sender, RoutedEventArgs e)
        {
            // Writes the current sheet to the old folder before the folder can change; this also
            // runs when the dialog is cancelled.
            SaveTimeSheet();

            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            CommonFileDialogResult result = dialog.ShowDialog();
            if (result == CommonFileDialogResult.Ok)
            {
                this.folderPath = dialog.FileName;
                FolderSelectButton.Content = "📂" + this.folderPath;
                DirectoryInfo parent = Directory.GetParent(folderPath + @"\");
                this.folderName = parent.Name;

                LoadTimeSheet();
            }
        }

        /// <summary>
        /// Copies every row into a new list and serializes it to timesheet.xml, overwriting any
        /// existing file.
        /// </summary>
        private void SaveTimeSheet()
        {
            this.tmpTimeSheetList = new List<TimeSheet>();
            foreach (TimeSheet item in this.timeSheetList)
            {
                TimeSheet timeSheet = new TimeSheet();
                timeSheet.A = item.A;
                timeSheet.B = item.B;
                timeSheet.C = item.C;
                timeSheet.D = item.D;
                timeSheet.E = item.E;
                timeSheet.BG = item.BG;
                timeSheet.Frame = item.Frame;
                this.tmpTimeSheetList.Add(timeSheet);
            }

            string timeSheetPath = this.folderPath + @"\" + TimeSheetFileName;
            XmlSerializer serializer = new XmlSerializer(typeof(List<TimeSheet>));
            using (StreamWriter sw = new StreamWriter(timeSheetPath))
            {
                serializer.Serialize(sw, this.tmpTimeSheetList);
            }
        }

        /// <summary>
        /// With a saved sheet, rebuilds the bound rows from the file and reloads the image cache;
        /// otherwise binds one placeholder row of "-" with frame 1 and leaves the cache as it is.
        /// </summary>
        private void LoadTimeSheet()
        {
            var timeSheetPath = this.folderPath + @"\" + TimeSheetFileName;
            if (File.Exists(timeSheetPath) == true)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<TimeSheet>));
                using (StreamReader sr = new StreamReader(timeSheetPath))
                {
                    this.tmpTimeSheetList = (List<TimeSheet>)serializer.Deserialize(sr);

                    this.timeSheetList = new ObservableCollection<TimeSheet>();
                    foreach (TimeSheet item in this.tmpTimeSheetList)
                    {
                        TimeSheet timeSheet = new TimeSheet();
                        timeSheet.A = item.A;
                        timeSheet.B = item.B;
                        timeSheet.C = item.C;
                        timeSheet.D = item.D;
                        timeSheet.E = item.E;
                        timeSheet.BG = item.BG;
                        timeSheet.Frame = item.Frame;
                        this.timeSheetList.Add(timeSheet);
                    }
                    TimeSheetView.ItemsSource = this.timeSheetList;
                }

                LoadPng();
            }
            else
            {
                this.timeSheetList = new ObservableCollection<TimeSheet>();
                this.timeSheetList.Add(new TimeSheet
                {
                    A = "-",
                    B = "-",
                    C = "-",
                    D = "-",
                    E = "-",
                    BG = "-",
                    Frame = 1,
                });
                TimeSheetView.ItemsSource = this.timeSheetList;
            }
        }

        private void LoadPng()
        {
            try
            {
                // Empties and restarts the cache so files from a previously loaded folder do not
                // remain.
                ReleaseAll();
                Initialize();

                for (int rowIndex = 0; rowIndex < this.timeSheetList.Count(); rowIndex++)
                {                    
                    // Starts at column 1, so column 0 files are not preloaded.
                    for (int columnIndex = 1; columnIndex < 7; columnIndex++)
                    {
                        string fileName = GetCellFileName(rowIndex, columnIndex);
                        if (fileName != "")
                        {
                            string filePath = folderPath + @"\" + fileName;
                            AddFile(filePath);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Any failure, such as a missing DLL, is shown to the user instead of ending the
                // load.
                MessageBox.Show(err.ToString());
            }
        }

        private void AnimeTool_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saves the sheet before the cache is released, so closing always writes
            // timesheet.xml.
            SaveTimeSheet();
            ReleaseAll();
        }

        private void TimeSheet_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Normalises the typed value before it is committed: a positive number becomes at
            // least three digits ("7" to "007", "1234" unchanged); "|", "/" and "\" all become the
            // hold mark "|"; "-" stays; anything else, including "0" or a negative number, becomes
            // empty.
            string text = (e.EditingElement as TextBox).Text;
            int frame = 0;
            int.TryParse(text, out frame);
            if (0 < frame)
            {
                text = frame.ToString("D3");
            }
            else
            {
                if (text == "-")
                {
                    text = "-";
                }
                else if (text == "|" || text == "/" || text == @"\")
                {
                    text = "|";
                }
                else
                {
                    text = "";
                }
            }
            (e.EditingElement as TextBox).Text = text;

            OpenCurrentCellFile();
        }

        /// <summary>
        /// Moving to another cell opens that cell's image in the external window.
        /// </summary>
        private void TimeSheet_CurrentCellChanged(object sender, EventArgs e)
        {
            OpenCurrentCellFile();
        }

        private void OpenCurrentCellFile()
        {
            try
            {
                int columnIndex = TimeSheetView.Columns.IndexOf(TimeSheetView.CurrentCell.Column);
                // Only editable cells in the first seven columns are handled; a missing current
                // cell gives -1 here and is skipped.
                if (0 <= columnIndex && columnIndex < 7 && TimeSheetView.Columns[columnIndex].IsReadOnly == false)
                {
                    int rowIndex = TimeSheetView.Items.IndexOf(TimeSheetView.CurrentCell.Item);
                    string fileName = GetCellFileName(rowIndex, columnIndex);
                    if (fileName != "")
                    {
                        IntPtr hWnd = FindWindow(TargetWindowClassName, null);

                        // Switching to a different file first has the external window handle
                        // command 40004, then re-adds the previous file to the cache. SendMessage,
                        // unlike the PostMessage below, waits for the window to handle the command
                        // before AddFile runs.
                        if (fileName != this.currentCellFileName)
                        {
                            SendMessage(hWnd, WM_COMMAND, new IntPtr(IDM_FILE_SAVE), IntPtr.Zero);

                            string filePath = folderPath + @"\" + this.currentCellFileName;
                            AddFile(filePath);
                            this.currentCellFileName = fileName;
                        }

                        // The file path goes on the clipboard as a file drop list, and command
                        // 40003 is posted so the external window picks it up without this method
                        // waiting.
                        StringCollection stringCollection = new StringCollection();
                        string clipboardFile = folderPath + @"\" + fileName;
                        stringCollection.Add(clipboardFile);
                        Clipboard.SetFileDropList(stringCollection);
                        PostMessage(hWnd, WM_COMMAND, new IntPtr(IDM_NEW_FROM_CLIPBOARD), IntPtr.Zero);

                        // The current file is not re-added to the cache here; only the other
                        // columns are blended before SendFile.
                        BlendReferenceImage(rowIndex, columnIndex);

                        SendFile();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString());
            }
        }

        /// <summary>
        /// Blends the resolved file of each of columns 0 to 5 except the current column, in column
        /// order; column 6 is never blended, and columns whose value resolves to nothing are
        /// skipped.
        /// </summary>
        private void BlendReferenceImage(int rowIndex, int columnIndex)
        {
            if (columnIndex != 0)
            {
                string fileName0 = GetCellFileName(rowIndex, 0);
                if (fileName0 != "")
                {
                    string filePath0 = folderPath + @"\" + fileName0;
                    BlendFile(filePath0);
                }
            }
            if (columnIndex != 1)
            {
                string fileName1 = GetCellFileName(rowIndex, 1);
                if (fileName1 != "")
                {
                    string filePath1 = folderPath + @"\" + fileName1;
                    BlendFile(filePath1);
                }
            }
            if (columnIndex != 2)
            {
                string fileName2 = GetCellFileName(rowIndex, 2);
                if (fileName2 != "")
                {
                    string filePath2 = folderPath + @"\" + fileName2;
                    BlendFile(filePath2);
                }
            }
            if (columnIndex != 3)
            {
                string fileName3 = GetCellFileName(rowIndex, 3);
                if (fileName3 != "")
                {
                    string filePath3 = folderPath + @"\" + fileName3;
                    BlendFile(filePath3);
                }
            }
            if (columnIndex != 4)
            {
                string fileName4 = GetCellFileName(rowIndex, 4);
                if (fileName4 != "")
                {
                    string filePath4 = folderPath + @"\" + fileName4;
                    BlendFile(filePath4);
                }
            }
            if (columnIndex != 5)
            {
                string fileName5 = GetCellFileName(rowIndex, 5);
                if (fileName5 != "")
                {
                    string filePath5 = folderPath + @"\" + fileName5;
                    BlendFile(filePath5);
                }
            }
        }

        /// <summary>
        /// Resolves which image a cell shows by walking up the column: "-" means no image, while
        /// "|", an empty value or any other non-positive text means "held from above". A positive
        /// number stops the walk, for example "003" gives folderName_column_003.png, with the
        /// column part taken from TimeSheet.GetColumnName. Out-of-range indexes, or reaching above
        /// the first row, give "".
        /// </summary>
        private string GetCellFileName(int rowIndex, int columnIndex)
        {
            string fileName = "";

            if (0 <= columnIndex && columnIndex < 7 && 0 <= rowIndex && rowIndex < this.timeSheetList.Count())
            {
                string columnName = TimeSheet.GetColumnName(columnIndex);

                while (0 <= rowIndex)
                {
                    string cellValue = this.timeSheetList[rowIndex][columnIndex];
                    int frame = -1;
                    // On failure TryParse sets frame to 0, so the -1 start value never reaches the
                    // checks below.
                    int.TryParse(cellValue, out frame);
                    if (cellValue == "-")
                    {
                        fileName = "";
                        break;
                    }
                    else if (cellValue == "|")
                    {
                        rowIndex--;
                    }
                    else if (0 < frame)
                    {
                        // The cell text is used as written, so "3" and "003" name different files;
                        // CellEditEnding pads typed numbers to keep them consistent.
                        fileName = folderName + "_" + columnName + "_" + cellValue + ".png";
                        break;
                    }
                    else
                    {
                        rowIndex--;
                    }
                }
            }

            return fileName;
        }
    }
}
