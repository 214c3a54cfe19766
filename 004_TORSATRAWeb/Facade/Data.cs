using System;
using MinoTia.HL7.ITS;

namespace TORSATRA.Facade.Data
{
    /// <summary>
    /// A named place (facility, region, VISN); every id's root is the domain.
    /// </summary>
    public class Place
    {
        public II Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A facility; its id's extension is a GUID.
    /// </summary>
    public class Facility : Place
    {
        public string Code { get; set; }
        public VistaSite VistaSite { get; set; }
    }

    /// <summary>
    /// The VistA site a facility belongs to.
    /// </summary>
    public class VistaSite
    {
        public II Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }

    public class Division
    {
        public II Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A user's profile: who, in which domain, at which facility; Salt keys the encrypted links
    /// and the anti-forgery tokens of the session.
    /// </summary>
    public class User
    {
        public II Id { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string Salt { get; set; }
        public Facility Facility { get; set; }
    }

    /// <summary>
    /// A user's read and write access at one facility.
    /// </summary>
    public class PermissionFacility
    {
        public Facility Facility { get; set; }
        public bool ReadAccess { get; set; }
        public bool WriteAccess { get; set; }
    }

    public class FacilitySettings
    {
        /// <summary>The code of the facility's entry in the TimeZone vocabulary.</summary>
        public CD FacilitySiteTimeZone { get; set; }
    }

    /// <summary>
    /// A group of sister facilities: their ids (as stored) or codes (as shown), comma separated.
    /// </summary>
    public class SisterSitesGroup
    {
        public int RecordNumber { get; set; }
        public string SiteCodeList { get; set; }
    }

    public class Patient
    {
        public II Id { get; set; }
        public string AdmittingDiagnosis { get; set; }
    }

    public class WaitingListItem
    {
        public II Id { get; set; }
        public DateTime CreationDate { get; set; }
        public Patient Patient { get; set; }
        public string LastEditBy { get; set; }
        public bool IsEvacuationPatient { get; set; }
        public Guid FlowId { get; set; }
        public Facility Facility { get; set; }
        public VistaSite VistaSite { get; set; }
        public CD WaitingArea { get; set; }
        public string Problem { get; set; }
        public CD EvacuationDispositionStatus { get; set; }
        public CD EvacuationTransportationProvider { get; set; }
    }
}

namespace TORSATRA.Facade.Data.Util
{
    /// <summary>
    /// The vocabularies the program reads.
    /// </summary>
    public enum Vocabulary
    {
        STANDARD_COMMENTS,
        TimeZone,
    }
}
