using MinoTia.HL7.ITS;

namespace TORSATRA.Web.Models.Shared
{
    /// <summary>
    /// An item of a list with a tick box.
    /// </summary>
    public class CheckItem<T>
    {
        public T Item { get; set; }
        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// A facility as a choice of a list.
    /// </summary>
    public class Site
    {
        public II Id { get; set; }
        public string Name { get; set; }
    }
}
