namespace ZenreVio.Classes
{
    /// <summary>
    /// One row of a check list. Sys holds the row's key, whose type depends on the list (an int
    /// id, a bool? roll call state or a Guid), and is read back as that type.
    /// </summary>
    public class FilterItem
    {
        public dynamic Sys { get; set; }
        public string Name { get; set; }
        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// A check-list row whose key type is known.
    /// </summary>
    public class FilterItem<T>
    {
        public T Sys { get; set; }
        public string Name { get; set; }
        public bool IsChecked { get; set; }
    }
}
