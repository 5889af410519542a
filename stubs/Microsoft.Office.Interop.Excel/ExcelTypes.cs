// Stand-in for Microsoft.Office.Interop.Excel (Excel's primary interop assembly): only the interfaces and
// members that AlnoBex's ExcelExporter calls. Excel is a host program; on Windows the exporter reaches it
// through COM activation (CLSID 00024500-0000-0000-C000-000000000046). Each interface carries the public
// interface identifier Excel registers and is dispatch-only, so the runtime calls every member by name
// through IDispatch: declaring a subset of members is enough. Nothing here has behaviour of its own.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Excel's application object (_Application).</summary>
    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application
    {
        Window ActiveWindow { get; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    [ComImport, Guid("000208DB-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbooks
    {
        Workbook Add([Optional] object Template);

        Workbook Open(string Filename, [Optional] object UpdateLinks, [Optional] object ReadOnly, [Optional] object Format,
            [Optional] object Password, [Optional] object WriteResPassword, [Optional] object IgnoreReadOnlyRecommended,
            [Optional] object Origin, [Optional] object Delimiter, [Optional] object Editable, [Optional] object Notify,
            [Optional] object Converter, [Optional] object AddToMru, [Optional] object Local, [Optional] object CorruptLoad);
    }

    /// <summary>A workbook (_Workbook).</summary>
    [ComImport, Guid("000208DA-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbook
    {
        Sheets Worksheets { get; }

        void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook);

        void Save();

        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru,
            object TextCodepage, object TextVisualLayout, object Local);
    }

    [ComImport, Guid("000208D7-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Sheets
    {
        int Count { get; }

        /// <summary>The sheet at a 1-based index or with a name (Excel's Item).</summary>
        object this[object Index] { get; }

        object Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type);
    }

    [ComImport, Guid("000208D8-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Worksheet
    {
        Application Application { get; }
        Names Names { get; }
        Range Cells { get; }
        Range Columns { get; }
        Range Rows { get; }
        string Name { get; set; }
        void Activate();
        // ws.Range[cell1, cell2] is the extension property WorksheetRangeExtensions.Range (below): C# cannot
        // declare Excel's parameterized Range property on an interface.
    }

    /// <summary>
    /// The worksheet seen through its parameterized Range property: the same COM object as the _Worksheet
    /// (same interface identifier), whose indexer is dispatched under the name "Range".
    /// </summary>
    [ComImport, Guid("000208D8-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface WorksheetRangeIndexer
    {
        [IndexerName("Range")]
        Range this[object Cell1, [Optional] object Cell2] { get; }
    }

    public static class WorksheetRangeExtensions
    {
        extension(_Worksheet worksheet)
        {
            /// <summary>Lets callers write <c>worksheet.Range[cell1, cell2]</c>.</summary>
            public WorksheetRangeIndexer Range => (WorksheetRangeIndexer)worksheet;
        }
    }

    [ComImport, Guid("00020846-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range
    {
        /// <summary>A cell relative to this range (Excel's Item): [row, column] or a 1-based [index].</summary>
        object this[object RowIndex, [Optional] object ColumnIndex] { get; }

        Borders Borders { get; }
        Font Font { get; }
        Interior Interior { get; }
        Range Cells { get; }
        object ColumnWidth { get; set; }
        object HorizontalAlignment { get; set; }
        object Name { get; set; }
        object RowHeight { get; set; }
        object ShrinkToFit { get; set; }
        object Value2 { get; set; }
        object VerticalAlignment { get; set; }
        object WrapText { get; set; }
        object AutoFit();
        object ClearContents();
    }

    [ComImport, Guid("00020893-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Window
    {
        bool FreezePanes { get; set; }
        int SplitColumn { get; set; }
        int SplitRow { get; set; }
    }

    [ComImport, Guid("0002084D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Font
    {
        object Bold { get; set; }
        object Color { get; set; }
        object Size { get; set; }
    }

    [ComImport, Guid("00020870-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Interior
    {
        object Color { get; set; }
    }

    [ComImport, Guid("00020855-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Borders
    {
        object LineStyle { get; set; }
    }

    [ComImport, Guid("000208B8-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Names
    {
        Name Add([Optional] object Name, [Optional] object RefersTo, [Optional] object Visible, [Optional] object MacroType,
            [Optional] object ShortcutKey, [Optional] object Category, [Optional] object NameLocal, [Optional] object RefersToLocal,
            [Optional] object CategoryLocal, [Optional] object RefersToR1C1, [Optional] object RefersToR1C1Local);
    }

    /// <summary>A defined name; no member of it is used.</summary>
    [ComImport, Guid("000208B9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Name
    {
    }
}
