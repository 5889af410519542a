/*
 * Exports project entries into an Excel workbook through Office COM interop, with ExportToExcel
 * running as the work of a progress dialog. Export asks for a target path. ExportToExcel then
 * opens that workbook or creates one, builds the column layout in Columns, and writes either one
 * sheet per package or a single "Entries" sheet. For a given name, AddWorksheet must run before
 * ExportSheetEntries, because it records the tab name that ExportSheetEntries looks up. Each
 * sheet's rows are written with one bulk array assignment and then styled by column type, and the
 * thread culture is switched to en-US around the Excel work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Windows.Interop;
using System.Threading;
using System.Globalization;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;
using AlnoBex.Models;

namespace AlnoBex.Exports
{
    /// <summary>
    /// State passes between calls: RequestSaveFilename sets _ExcelFileName, ExportToExcel sets the
    /// Excel objects and Columns, and AddWorksheet fills CompactedSheetNames for ExportSheetEntries
    /// to read.
    /// </summary>
    public class ExcelExporter
    {
        /// <summary>
        /// Set only when the save dialog is confirmed; ExportToExcel reads it to choose between
        /// opening an existing workbook and creating a new one.
        /// </summary>
        private string _ExcelFileName;
        /// <summary>
        /// Created at the start of ExportToExcel and set back to null after Quit, so it refers to a
        /// live Excel instance only during an export.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application m_oExcelApp;
        private Workbook m_oWorkbook;

        /// <summary>
        /// Holds the thread culture between SetNewCurrentCulture and ResetCurrentCulture; the two
        /// calls must be paired or the thread keeps en-US.
        /// </summary>
        private CultureInfo oldCI;

        private Project Project { get; set; }

        // Sheet format constants
        int PackageNameRowNumber = 1;
        /// <summary>
        /// Row 1 holds the package label and row 2 the column titles, so entry data starts at row 3
        /// (TitlesRowNumber + 1).
        /// </summary>
        int TitlesRowNumber = 2;

        /// <summary>
        /// Widths are in Excel column-width units; language and tag columns both use
        /// LanguageColumnsWidth, and the four fixed columns use EntriesColumnWidth.
        /// </summary>
        const int EntriesColumnWidth = 30;
        const int PlatformsColumnWidth = 13;
        const int LanguageColumnsWidth = 40;
        /// <summary>
        /// Row heights are in points and apply to rows 1 and 2 only.
        /// </summary>
        const int TitleRowHeight = 40;
        const int TitleRowFontSize = 14;
        const int PackagesRowHeight = 40;
        const string m_strConventionNameFormat = "{0} - {1}";

        Views.ProgressView _ProgressView;

        /// <summary>
        /// Nothing in this class sets this to true, so ExportToExcel takes the single "Entries"
        /// sheet branch.
        /// </summary>
        bool ExportOneSheetPerPackage = false;

        /// <summary>
        /// Maps a package name, or "Entries", to the tab name given to its sheet; written by
        /// AddWorksheet and read by ExportSheetEntries.
        /// </summary>
        Dictionary<string, string> CompactedSheetNames = new Dictionary<string, string>();
        /// <summary>
        /// Next counter for each 27-character prefix plus '~', so that distinct long names sharing
        /// a prefix get suffixes ~1, ~2 and so on.
        /// </summary>
        Dictionary<string, int> CompactNameCounts = new Dictionary<string, int>();        

        public ExcelExporter(Project project)
        {
            Project = project;
        }

        /// <summary>
        /// Returns true only when the user confirms the dialog, and in that case stores the chosen
        /// path; on cancel, any earlier path is left as it was.
        /// </summary>
        public bool RequestSaveFilename()
        {
            bool bRetCode = false;
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = "ExcelExport.xlsx"; // Default file name
            dlg.DefaultExt = ".xlsx"; // Default file extension
            dlg.Filter = "Excel file (.xlsx)|*.xlsx"; // Filter files by extension
            dlg.Title = "Select the Excel filename for export";

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            bRetCode = result == true;
            // ShowDialog returns a nullable bool, so comparing it with true treats both null and
            // false as a cancel.
            if (bRetCode)
            {    
                _ExcelFileName = dlg.FileName;              
            }

            return bRetCode;
        }

        /// <summary>
        /// When no list is given, all project entries are exported. ExportToExcel reads its entries
        /// from e.Argument, so the list handed to the progress view is the one it expects to
        /// receive there.
        /// </summary>
        public void Export(IEnumerable<EntryDescriptor> nodesToExport = null)
        {
            if (RequestSaveFilename())
            {
                _ProgressView = new Views.ProgressView(ExportToExcel, nodesToExport ?? Project.AllEntries, "Exporting Assets", "Exporting Assets to Excel File");
                _ProgressView.ShowDialog();
            }
        }

        // Names longer than 27 characters are cut to a 27 characters prefix followed by '~' and a counter,
        // so that different packages sharing the same prefix still get unique sheet names.
        public string CompactSheetName(string sheetName)
        {
            // Example: a 35-character name becomes its first 27 characters followed by '~' and
            // "1", giving a 29-character tab name.
            const int cMinPrefixCharactersToDisplayInSheetTab = 27;
            const char cTildaChar = '~';

            if (sheetName.Length > cMinPrefixCharactersToDisplayInSheetTab)
            {
                string compactedSheetName;
                // A name that is already mapped returns its stored tab name, so once AddWorksheet
                // has recorded it, later calls give the same result.
                if (!CompactedSheetNames.TryGetValue(sheetName, out compactedSheetName))
                {
                    string strPrefix = sheetName.Substring(0, cMinPrefixCharactersToDisplayInSheetTab) + cTildaChar;
                    int count;
                    if (!CompactNameCounts.TryGetValue(strPrefix, out count))
                    {
                        // New prefix, simply initialize count so that the first compacted name will have '~1' as suffix
                        count = 1;
                    }

                    // Example: two different 30-character names with the same first 27 characters
                    // get "~1" and then "~2", because the stored count is 2 after the first call.
                    compactedSheetName = strPrefix + count.ToString();  //Count is 1-based, not zero-based, so it will end up being 1 by default

                    // And store the new count for this prefix in dictionary
                    CompactNameCounts[strPrefix] = count + 1;
                }
                return compactedSheetName;
            }
            
            // Default use that name
            return sheetName;            
        }

        /// <summary>
        /// One output column: title text, 1-based position, width and kind. For language columns it
        /// also holds the language whose text fills the column. ColumnRangeName becomes a workbook
        /// name on the whole column only for columns that are neither language nor tag columns.
        /// </summary>
        public class ColumnDef
        {
            public string ColumnName;
            public string ColumnRangeName;
            public int ColumnPos;
            public LanguageDescription Language;
            public int ColumnWidth;
            public EColumnType ColumnType;            
        }

        /// <summary>
        /// Filled by AddColumn in the order ExportToExcel adds columns, so each ColumnPos equals
        /// its list index plus one.
        /// </summary>
        public List<ColumnDef> Columns = new List<ColumnDef>();

        private void AddColumn(string ColumnName, EColumnType ColumnType, int ColumnWidth, string ColumnRangeName, LanguageDescription Language = null)
        {            
            // Excel columns are 1-based, so the first column added gets position 1.
            Columns.Add(new ColumnDef() { ColumnName = ColumnName, ColumnPos = Columns.Count+1, ColumnType = ColumnType, ColumnWidth = ColumnWidth, ColumnRangeName = ColumnRangeName, Language = Language });            
        }

        /// <summary>
        /// Chooses how ExportSheetEntries fills a column's cells and which colors it uses.
        /// </summary>
        public enum EColumnType
        {
            EntryName,
            UniqueId,
            Comment,
            Package,
            LanguageText,
            Tag
        }

        /// <summary>
        /// In an existing workbook, a sheet whose tab already has the compacted name is cleared and
        /// reused; otherwise a new sheet is added. In both cases the name mapping is recorded.
        /// Dictionary.Add throws if packageName was already recorded, so each name can be added
        /// once per exporter.
        /// </summary>
        private void AddWorksheet(string packageName, bool newExcelFile)
        {

            string compactedSheetName = CompactSheetName(packageName);
            int workSheetCount = m_oWorkbook.Worksheets.Count;

            Microsoft.Office.Interop.Excel._Worksheet outWorkSheet;
            if (!newExcelFile)
            {
                // Search for worksheet with same name, and reuse it as is
                for (int i = 0; i < workSheetCount; i++)
                {
                    // Interop collections are indexed from 1, hence i + 1.
                    Microsoft.Office.Interop.Excel._Worksheet oWorkSheet = m_oWorkbook.Worksheets[i + 1] as Microsoft.Office.Interop.Excel._Worksheet;
                    if (oWorkSheet.Name == compactedSheetName)
                    {
                        // ClearContents removes values and formulas but keeps the existing
                        // formatting.
                        oWorkSheet.Cells.ClearContents();
                        CompactedSheetNames.Add(packageName, compactedSheetName);
                        return;                                               
                    }
                }
            }

            // The new sheet takes the compacted name, which stays within Excel's 31-character
            // limit for tab names as long as the counter has at most three digits.
            outWorkSheet = m_oWorkbook.Worksheets.Add() as Microsoft.Office.Interop.Excel._Worksheet;
            outWorkSheet.Name = compactedSheetName;

            CompactedSheetNames.Add(packageName, compactedSheetName);
        }


        /// <summary>
        /// Writes one sheet in this order: look up and clear the tab, add the package label if
        /// needed, write the titles, write all rows as one array, then set borders, colors, widths,
        /// title-row style and frozen panes. With an empty entry list, only the label and titles
        /// are written.
        /// </summary>
        private void ExportSheetEntries(string sheetName, List<EntryDescriptor> entriesInSheet, bool sheetIsPackage)
        {                       
            var projectLanguages = Project.ProjectLanguages;
            int languageCount = projectLanguages.Count;
            
            // Get area that will be used for the sheet, and clear it
            string compactedSheetName;
            // If AddWorksheet was not called for this name, a message is shown and nothing is
            // written.
            if (!CompactedSheetNames.TryGetValue(sheetName, out compactedSheetName))
            {
                AsoboMisc.MessageBoxEx.Show("Big error when exporting to excel!", "");
                return;
            }

            Microsoft.Office.Interop.Excel._Worksheet oWorkSheet = AsoboMisc.ExcelHelper.GetWorkSheet(m_oWorkbook, compactedSheetName);
            oWorkSheet.Activate();
            oWorkSheet.Cells.ClearContents();

            // if sheet is a package export, first write the package name
            if (sheetIsPackage)
            {
                Range oRange = oWorkSheet.Cells[PackageNameRowNumber, 1] as Range;
                oRange.Value2 = "Package Name:";

                oRange = oWorkSheet.Cells[PackageNameRowNumber, 2] as Range;
                oRange.Value2 = sheetName;
            }

            // First write the column titles in the second line
            CreateExcelColumnTitles(oWorkSheet);

            // Then write the lines contents            
            if (entriesInSheet.Any())
            {
                int numEntries = entriesInSheet.Count;
                int numColumns = Columns.Count;

                // Rows follow the entries and columns follow ColumnPos - 1. Assigning the whole
                // array to a range of the same size writes every cell in one COM call.
                string[,] entries = new string[numEntries, numColumns];

                int nIndex = 0;

                foreach (EntryDescriptor entry in entriesInSheet)
                {
                    foreach (var column in Columns)
                    {
                        int columnIndex = column.ColumnPos - 1;

                        switch (column.ColumnType)
                        {
                            case EColumnType.Package: 
                                { entries[nIndex, columnIndex] = entry.Package.Name; break; }
                            case EColumnType.EntryName:
                                { entries[nIndex, columnIndex] = entry.Name; break; }
                            case EColumnType.UniqueId:
                                { entries[nIndex, columnIndex] = $"{entry.UUID}"; break; }
                            case EColumnType.Comment:
                                { entries[nIndex, columnIndex] = entry.Comment; break; }
                            case EColumnType.LanguageText:
                                {
                                    string text = entry.Languages[column.Language].Text;
                                    entries[nIndex, columnIndex] = text;
                                    break;
                                }
                            case EColumnType.Tag:
                                string tagKey = column.ColumnName;
                                string tagValue;
                                // An entry without this tag leaves its array element null, so its
                                // cell stays empty.
                                if (entry.Tags.TryGetValue(tagKey, out tagValue))
                                {
                                    entries[nIndex, columnIndex] = tagValue;
                                }
                                break;
                        }
                    }

                    nIndex++;
                }

                // Example: 5 entries and 6 columns give rows 3 to 7 and columns 1 to 6, which
                // match the 5x6 array exactly.
                Range oRange = oWorkSheet.Range[oWorkSheet.Cells[TitlesRowNumber + 1, 1], oWorkSheet.Cells[TitlesRowNumber + numEntries, numColumns]];
                oRange.Value2 = entries;

                // draw borders for all cells
                oRange = oWorkSheet.Range[oWorkSheet.Cells[PackageNameRowNumber, 1], oWorkSheet.Cells[TitlesRowNumber + numEntries, numColumns]];
                oRange.Borders.LineStyle = XlLineStyle.xlContinuous;

                // columns colors
                foreach (var column in Columns)
                {
                    int columnPos = column.ColumnPos;

                    // oRange covers only this column's data cells; headerRange is the whole
                    // column, and its cell at index TitlesRowNumber is the title cell.
                    oRange = oWorkSheet.Range[oWorkSheet.Cells[TitlesRowNumber + 1, columnPos], oWorkSheet.Cells[TitlesRowNumber + numEntries, columnPos]];
                    Range headerRange = oWorkSheet.Columns[columnPos] as Range;
                    headerRange.ColumnWidth = column.ColumnWidth;

                    if (column.Language != null)
                    {
                        // Colors alternate by position: column 5 (odd) gets Silver data and a
                        // DimGray title, while column 6 gets LightGray and Gray.
                        oRange.Interior.Color = ((column.ColumnPos % 2 == 0) ? System.Drawing.Color.LightGray : System.Drawing.Color.Silver);
                        (headerRange.Cells[TitlesRowNumber] as Range).Interior.Color = ((column.ColumnPos % 2 == 0) ? System.Drawing.Color.Gray : System.Drawing.Color.DimGray);

                        // Wrapping applies to the whole column and is then turned off for row 1,
                        // which holds the package label.
                        headerRange.WrapText = true;                        
                        (headerRange.Cells[PackageNameRowNumber] as Range).WrapText = false;

                        // AutoFit runs after ColumnWidth is set, so the final width follows the
                        // content.
                        headerRange.AutoFit();                                               
                    }
                    else if (column.ColumnType == EColumnType.Tag)
                    {
                        oRange.Interior.Color = ((column.ColumnPos % 2 == 0) ? System.Drawing.Color.Orange : System.Drawing.Color.DarkOrange);
                        (headerRange.Cells[TitlesRowNumber] as Range).Interior.Color = ((column.ColumnPos % 2 == 0) ? System.Drawing.Color.Gray : System.Drawing.Color.DimGray);

                        headerRange.WrapText = true;
                        (headerRange.Cells[PackageNameRowNumber] as Range).WrapText = false;

                        headerRange.AutoFit();
                    }
                    else
                    {
                        // Only the fixed columns get a name such as "Packages", "Entries", "Ids"
                        // or "Comments", referring to the whole column.
                        headerRange.Name = column.ColumnRangeName;

                        switch (column.ColumnType)
                        {
                            case EColumnType.Package:
                                {
                                    oRange.Interior.Color = System.Drawing.Color.FromArgb(132, 151, 176);
                                    (headerRange.Cells[TitlesRowNumber] as Range).Interior.Color = System.Drawing.Color.Gray;
                                    break;
                                }
                            case EColumnType.EntryName:
                                {
                                    oRange.Interior.Color = System.Drawing.Color.DeepSkyBlue;
                                    (headerRange.Cells[TitlesRowNumber] as Range).Interior.Color = System.Drawing.Color.DodgerBlue;
                                    break;
                                }
                            case EColumnType.UniqueId:
                                {
                                    oRange.Interior.Color = System.Drawing.Color.DeepSkyBlue;
                                    (headerRange.Cells[TitlesRowNumber] as Range).Interior.Color = System.Drawing.Color.DodgerBlue;
                                    // ShrinkToFit reduces the displayed font size of id cells so
                                    // they fit the column width instead of overflowing.
                                    headerRange.ShrinkToFit = true;
                                    break;
                                }
                            case EColumnType.Comment:
                                {
                                    oRange.Interior.Color = System.Drawing.Color.PaleGreen;
                                    (headerRange.Cells[TitlesRowNumber] as Range).Interior.Color = System.Drawing.Color.MediumSeaGreen;
                                    break;
                                }

                        }
                    }


                }

                // This row styling sits inside the non-empty branch, so a sheet with no entries
                // keeps default row heights and fonts.
                oRange = (oWorkSheet.Rows[PackageNameRowNumber]) as Range;
                oRange.RowHeight = PackagesRowHeight;

                oRange = (oWorkSheet.Rows[TitlesRowNumber]) as Range;
                oRange.Font.Bold = true;
                oRange.RowHeight = TitleRowHeight;
                oRange.Font.Color = System.Drawing.Color.LightGray;
                oRange.Font.Size = TitleRowFontSize;
                oRange.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                oRange.VerticalAlignment = XlVAlign.xlVAlignCenter;

                // Names.Add on a worksheet creates a name scoped to that sheet, so each sheet can
                // have its own "TitleRow".
                oWorkSheet.Names.Add("TitleRow", oRange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                // The split settings apply to the active window, so the sheet is activated first.
                // Splitting at row 2 and column 1 and freezing keeps the titles and the first
                // column visible while scrolling.
                oWorkSheet.Activate();
                oWorkSheet.Application.ActiveWindow.SplitRow = TitlesRowNumber;
                oWorkSheet.Application.ActiveWindow.SplitColumn = 1;
                oWorkSheet.Application.ActiveWindow.FreezePanes = true;
            }

        }

        /// <summary>
        /// Writes each ColumnName into the title row at its ColumnPos, using one COM call per cell.
        /// </summary>
        private void CreateExcelColumnTitles(Microsoft.Office.Interop.Excel._Worksheet oWorkSheet)
        {
            int cellRowNum = TitlesRowNumber;

            foreach (var column in Columns)
            {
                int columnPos = column.ColumnPos;

                Range oRange = oWorkSheet.Cells[cellRowNum, columnPos] as Range;
                oRange.Value2 = column.ColumnName;
            }
        }

        /// <summary>
        /// Runs on the background worker. Steps: read entries, start Excel, switch culture, open or
        /// create the workbook, build columns, write sheets, restore culture, save unless
        /// cancelled, close and quit.
        /// </summary>
        public void ExportToExcel(BackgroundWorker sender, DoWorkEventArgs e)
        {
            IEnumerable<EntryDescriptor> nodes = e.Argument as IEnumerable<EntryDescriptor>;
            List<EntryDescriptor> nodesToExport = nodes.ToList();
            // Starts Excel through COM from a fixed class id and casts the result to the interop
            // Application; no workbook is open at this point.
            m_oExcelApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));

            // From here until ResetCurrentCulture, all the following Excel calls run under en-US.
            SetNewCurrentCulture();

            bool newExcelFile = false;
            if (File.Exists(_ExcelFileName))
            {
                // An existing file that cannot be opened exclusively is left untouched: the user
                // is told, the culture is restored, Excel quits, and the method returns.
                if (!AsoboMisc.FileHelper.CanOpenExclusive(_ExcelFileName))
                {
                    AsoboMisc.MessageBoxEx.Show("Export to Excel", "", "The file is already opened elsewhere, close it and try again", System.Windows.MessageBoxButton.OK);
                    ResetCurrentCulture();
                    m_oExcelApp.Quit();
                    m_oExcelApp = null;
                    return;
                }
                else
                {
                    m_oWorkbook = m_oExcelApp.Workbooks.Open(_ExcelFileName, ReadOnly: false);
                }
            }
            else
            {
                // A new workbook is saved later with SaveAs. newExcelFile also tells AddWorksheet
                // not to search for sheets to reuse.
                m_oWorkbook = m_oExcelApp.Workbooks.Add();
                newExcelFile = true;
            }
           
            // First create the columns
            AddColumn("Package", EColumnType.Package, EntriesColumnWidth, "Packages");
            AddColumn("Entry Name", EColumnType.EntryName, EntriesColumnWidth, "Entries");
            AddColumn("Entry Id", EColumnType.UniqueId, EntriesColumnWidth, "Ids");
            AddColumn("Comment", EColumnType.Comment, EntriesColumnWidth, "Comments");

            var projectLanguages = Project.ProjectLanguages;
            // One tag column per distinct tag key across the exported entries; for example,
            // entries tagged {a, b} and {b, c} yield three tag columns.
            var exportedTags = nodesToExport.SelectMany(entry => entry.Tags.Keys).Distinct().ToList();

            foreach (var lang in projectLanguages)
            {
                // The title reads as ISO code, slash, language name. The ISO code is stored as the
                // range name but is not applied, because language columns skip naming.
                AddColumn(lang.IsoCode + "/" + lang.Name, EColumnType.LanguageText, LanguageColumnsWidth, lang.IsoCode, lang);
            }
           
            foreach (var tag in exportedTags)
            {
                AddColumn(tag, EColumnType.Tag, LanguageColumnsWidth, tag);
            }

            // Then create one sheet per packages                
            if (ExportOneSheetPerPackage)
            {
                // Entries are grouped by their Package object, giving one sheet and one progress
                // step per group.
                var allPackages = nodesToExport.GroupBy(p => p.Package).ToList();

                int numPackages = allPackages.Count;
                int numPackagesDone = 0;
                
                foreach (var group in allPackages)
                {
                    var package = group.Key;

                    // Progress uses integer division: 3 packages done out of 8 reports 300 / 8 =
                    // 37 percent.
                    sender.ReportProgress((numPackagesDone * 100) / numPackages, "exporting package " + package.Name);

                    AddWorksheet(package.Name, newExcelFile);

                    List<EntryDescriptor> entriesInPackage = group.ToList();

                    ExportSheetEntries(package.Name, entriesInPackage, true);

                    // Cancellation is checked only after a sheet is fully written. A sheet that
                    // has started always completes; the workbook is then closed unsaved below.
                    if (sender.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    numPackagesDone++;
                }
            }
            else
            {
                AddWorksheet("Entries", newExcelFile);

                ExportSheetEntries("Entries", nodesToExport, false);

                if (sender.CancellationPending)
                {
                    e.Cancel = true;
                }
            }

            // The culture is restored before saving, so Save and SaveAs run under the thread's
            // original culture.
            ResetCurrentCulture();

            // A cancelled export saves nothing; its workbook is only closed below.
            if (newExcelFile && !e.Cancel)
            {
                // xlOpenXMLWorkbook writes the .xlsx format that the save dialog offers.
                m_oWorkbook.SaveAs(_ExcelFileName, XlFileFormat.xlOpenXMLWorkbook, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            else if (!e.Cancel)
            {
                m_oWorkbook.Save();
            }

            // Passing false prevents a second save or a save prompt, because the workbook has
            // already been saved or the export was cancelled.
            m_oWorkbook.Close(false);
            // Quit closes the Excel instance started at the top of this method.
            m_oExcelApp.Quit();

            // Release the references
            m_oExcelApp = null;
            m_oWorkbook = null;

            // After the references are cleared, forcing a collection and waiting for finalizers
            // lets unreferenced COM wrappers be finalized and release their Excel references.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void SetNewCurrentCulture()
        {
            oldCI = Thread.CurrentThread.CurrentCulture;
            // Only CurrentCulture changes; CurrentUICulture is left as it was.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }

        private void ResetCurrentCulture()
        {
            // Restores the culture saved by SetNewCurrentCulture, which must have run first in the
            // same export.
            Thread.CurrentThread.CurrentCulture = oldCI;
        }
    }
}
