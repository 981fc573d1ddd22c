// Stands in for Microsoft.Office.Interop.Excel: the enum values ExcelReport uses, with Excel's numbers.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle { xlR1C1 = -4150 }

    public enum XlFileFormat { xlWorkbookNormal = -4143 }

    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public enum XlSheetType { xlWorksheet = -4167 }

    public enum XlLineStyle { xlContinuous = 1 }

    public enum XlBorderWeight { xlHairline = 1, xlThin = 2 }

    public enum XlColorIndex { xlColorIndexAutomatic = -4105 }

    public enum XlBordersIndex { xlInsideVertical = 11, xlInsideHorizontal = 12 }
}
