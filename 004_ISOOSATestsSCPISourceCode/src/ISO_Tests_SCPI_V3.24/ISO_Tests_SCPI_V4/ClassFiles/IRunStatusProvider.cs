namespace RalroTra.Utilities
{
  /// <summary>
  /// Summary description for IRunStatusProvider.
  /// </summary>
  public interface IRunStatusProvider
  {
    bool IsRunning { get; }
  }
}
