/// <summary>
/// Holds a name, an integer ID and a description, all set once in the constructor and exposed
/// read-only.
/// </summary>
public class TestNameIdDescr
{
    private readonly string mName;
    private readonly int mID;
    private readonly string mDescription;

    public TestNameIdDescr(string name, int ID, string description)
    {
        mName = name;
        mID = ID;
        mDescription = description;
    }

    public string Name
    {
        get { return mName; }
    }

    public int ID
    {
        get { return mID; }
    }

    public string Description
    {
        get { return mDescription; }
    }

    /// <summary>
    /// Text conversion yields only the name, leaving out the ID and description.
    /// </summary>
    public override string ToString()
    {
        return Name;
    }
}
