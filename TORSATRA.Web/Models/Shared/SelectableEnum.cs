using System;
using TORSATRA.VistaIntegration.FacadeContracts;

namespace TORSATRA.Web.Models.Shared
{
    /// <summary>
    /// An enum value offered in a list, with its display name and whether it is chosen.
    /// </summary>
    public class SelectableEnum<T> where T : struct
    {
        public SelectableEnum()
        {
        }

        public SelectableEnum(T value, bool selected)
        {
            EnumValue = value;
            IsSelected = selected;
        }

        public T EnumValue { get; set; }
        public string EntityName { get { return EnumValue.ToString(); } }
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// A configured VistA site offered in a list, with its display name and whether it is chosen.
    /// </summary>
    public class SelectableSite
    {
        public SelectableSite()
        {
        }

        public SelectableSite(VistASite site, bool selected)
        {
            Id = site.Id;
            EntityName = site.Name;
            IsSelected = selected;
        }

        public string Id { get; set; }
        public string EntityName { get; set; }
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// One integration job run as the audit page shows it.
    /// </summary>
    public class JobLogModel
    {
        public string EndDate { get; set; }
        public string StartDate { get; set; }
        public string ErrorMessage { get; set; }
        public string Details { get; set; }
        public string LaunchType { get; set; }
        public string Parameters { get; set; }
        public string RetrievalMethod { get; set; }
        public string RetrievedDataType { get; set; }
        public string RetrievedEntriesNumber { get; set; }
        public string Status { get; set; }
        public string VistaId { get; set; }
        public string VistaName { get; set; }
        public int TotalCount { get; set; }
        public int Index { get; set; }
        public DateTime? EndDateTime { get; set; }
    }
}
