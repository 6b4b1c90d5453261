// Part of the stand-in for Excel's object model: see Application.cs. The enumerations hold the
// values the program uses, with Excel's numbers.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate { xlWBATWorksheet = -4167 }

    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135 }

    public enum XlLineStyle { xlContinuous = 1 }

    public enum XlAutoFilterOperator { xlFilterValues = 7 }

    public enum XlDVType { xlValidateList = 3 }

    public enum XlDVAlertStyle { xlValidAlertStop = 1 }

    public enum XlFormatConditionOperator { xlBetween = 1 }
}
