// Replacement for AsoboMisc.ExcelHelper (internal library): finds or adds a worksheet by name.
using System;
using Microsoft.Office.Interop.Excel;

namespace AsoboMisc
{
    public static class ExcelHelper
    {
        /// <summary>The workbook's worksheet of that name (Excel's names ignore case), or a new one so
        /// named, added after the last sheet.</summary>
        public static _Worksheet GetWorkSheet(Workbook workbook, string sheetName)
        {
            Sheets sheets = workbook.Worksheets;
            for (int index = 1; index <= sheets.Count; index++)
            {
                var sheet = (_Worksheet)sheets[index];
                if (string.Equals(sheet.Name, sheetName, StringComparison.OrdinalIgnoreCase))
                {
                    return sheet;
                }
            }

            var newSheet = (_Worksheet)sheets.Add(After: sheets[sheets.Count]);
            newSheet.Name = sheetName;
            return newSheet;
        }
    }
}
