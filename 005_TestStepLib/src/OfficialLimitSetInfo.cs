/// <summary>
/// Holds a name and a full path string, both set once in the constructor and exposed read-only.
/// </summary>
public class OfficialLimitSetInfo
{
    private readonly string mFullPath;
    private readonly string mName;

    public OfficialLimitSetInfo(string name, string fullPath)
    {
        mName = name;
        mFullPath = fullPath;
    }

    public string Name
    {
        get { return mName; }
    }

    public string FullPath
    {
        get { return mFullPath; }
    }

    /// <summary>
    /// Returns only the name, without the path.
    /// </summary>
    public override string ToString()
    {
        return Name;
    }
}
