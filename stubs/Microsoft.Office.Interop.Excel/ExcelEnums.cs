// Stand-in for Microsoft.Office.Interop.Excel (Excel's primary interop assembly): the enumeration members
// that AlnoBex's ExcelExporter names, with the values Excel documents for them.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat
    {
        xlOpenXMLWorkbook = 51,
    }

    public enum XlHAlign
    {
        xlHAlignCenter = -4108,
    }

    public enum XlVAlign
    {
        xlVAlignCenter = -4108,
    }

    public enum XlLineStyle
    {
        xlContinuous = 1,
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
    }
}
