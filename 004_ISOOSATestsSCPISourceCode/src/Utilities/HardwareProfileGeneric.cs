/*
 * Generic hardware profile that leaves the scope software version, model number and serial number
 * out of reports and throws for any other optional report item.
 */
namespace RalroTra.Utilities
{
  public class HardwareProfileGeneric: HardwareProfile
  {
    public override bool IncludeInReport(OptionalReportItem reportItem)
    {
      switch (reportItem)
      {
        case OptionalReportItem.ScopeSWVersion:
          return false;
        case OptionalReportItem.ScopeModelNumber:
          return false;
        case OptionalReportItem.ScopeSerialNumber:
          return false;
        default:
          throw new System.ArgumentOutOfRangeException("reportItem");
      }
    }
  }
}
