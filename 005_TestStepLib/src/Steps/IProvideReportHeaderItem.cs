namespace TestStepLib.Objects
{
    /// <summary>
    /// Describes a class that can provide a table row for the report.
    /// </summary>
    public interface IProvideReportHeaderItem
    {
        ReportHeader.ReportHeaderItem GetHeaderItem();
    }
}
