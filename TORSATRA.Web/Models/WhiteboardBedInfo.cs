using System.Collections.Generic;
using System.Linq;
using TORSATRA.Facade.Data;
using TORSATRA.Utils;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// A row of the ward whiteboard: a bed, its patient as the display choices show them, its
    /// state and its icons.
    /// </summary>
    public class WhiteboardBedInfo
    {
        public string WardName { get; set; }
        public string BedName { get; set; }
        public string Patient { get; set; }
        public string Gender { get; set; }
        public string GenderColor { get; set; }
        public string StaffAttending { get; set; }
        public string Status { get; set; }
        public string Comment { get; set; }
        public string LosWard { get; set; }
        public string Icons { get; set; }

        /// <summary>
        /// The rows of the beds: the patient by name, or by code ("Code": the last name's initial and
        /// the SSN's last four digits); the gender's colour when gender colours are on ("Yes"); the staff,
        /// the attending or both; the active icons of the patient, by name for a report.
        /// </summary>
        public static List<WhiteboardBedInfo> GetWhiteboardData(List<IconInfo> icons, string genderColorCode, string displayPTCode, string staffAttending, IList<BedInfo> beds, bool forReport)
        {
            return beds.Select(bed => new WhiteboardBedInfo
            {
                WardName = bed.WardName,
                BedName = bed.BedName,
                Patient = string.IsNullOrEmpty(bed.SSN) ? string.Empty : displayPTCode == "Code" ? bed.PatientLastName.Substring(0, 1) + bed.SSN.Substring(bed.SSN.Length - 4) : bed.PatientLastName,
                Gender = bed.PatientGender,
                GenderColor = genderColorCode == "Yes" && bed.PatientGender != null ? (bed.PatientGender == "Male" ? "Blue" : "Pink") : null,
                StaffAttending = staffAttending == "Staff" ? bed.Staff : staffAttending == "Attending" ? bed.Attending : staffAttending == "Staff and Attending" ? string.Join(" / ", new[] { bed.Staff, bed.Attending }.Where(x => x != null)) : null,
                Status = bed.Reason ?? bed.BedAvailabilityStatusCode,
                Comment = bed.Comment,
                LosWard = string.IsNullOrEmpty(bed.SSN) ? string.Empty : bed.LosWard.ElapsedTime(),
                Icons = string.Join(forReport ? ", " : " ", icons.Where(i => bed.IconFlagIdsOfPatientList.Contains(i.IconId)).Select(i => forReport ? i.IconName : i.ImageName)),
            }).ToList();
        }
    }
}
