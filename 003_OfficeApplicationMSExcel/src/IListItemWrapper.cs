namespace OfficeApplication.MSExcel
{
    /// <summary>
    /// A wrapper that can stand in a list under its name.
    /// </summary>
    public interface IListItemWrapper
    {
        string Name { get; }
    }
}
