namespace TestStepLib.Objects
{
    public enum ProjectAccess
    {
        /// <summary>
        /// Show html read only version
        /// </summary>
        HtmlReadOnly = 0,
        /// <summary>
        /// Show read only version if files are available
        /// </summary>
        ReadOnly,
        /// <summary>
        /// Show read/write version
        /// </summary>
        Full,
    };
}
