/*
 * Holds the data of the bed-unavailable reason pages and joins each reason to the display name of
 * its type for listing.
 */
using System.Collections.Generic;
using System.Linq;
using MinoTia.HL7.ITS;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// The bed-unavailable reasons with their types, and the one added, edited or deleted.
    /// </summary>
    public class UnavailableReasonViewModel : BaseViewModel
    {
        public string UnavailableReasonText { get; set; }
        public string UnavailableReasonType { get; set; }
        public string UnavailableReasonTypeText { get; set; }
        public string UnavailableReasonCode { get; set; }
        public string Message { get; set; }
        public string DisplayButtonWhenMissingReasonText { get; set; }
        public string DisplayButtonWhenSuccessfullyEditReasonText { get; set; }
        public CDList UnavailableReasonTypeList { get; set; }
        public List<CDWithProperties> UnavailableReasonList { get; set; }

        /// <summary>Each reason with the name of its type (its "Type" property names a type).</summary>
        public IEnumerable<UnavailableReasonItemViewModel> UnavailableReasonListExtended
        {
            // The list is built anew on each read and evaluated lazily, so every enumeration makes
            // new item objects. Reading it throws ArgumentNullException when UnavailableReasonList
            // is null.
            get
            {
                // ReasonType is the displayName of the first type in UnavailableReasonTypeList
                // whose code equals the value of any of the reason's properties named Type, or
                // null if none matches. For example, a reason with Type "B" among types A and B
                // gets B's display name.
                return UnavailableReasonList.Select(reason => new UnavailableReasonItemViewModel
                {
                    Model = reason,
                    ReasonType = UnavailableReasonTypeList.Where(type => reason.Properties.Any(p => p.PropertyName.text == "Type" && p.PropertyValue.text == type.code)).Select(type => type.displayName).FirstOrDefault(),
                    LoggedUser = LoggedUser,
                });
            }
        }
    }

    public class UnavailableReasonItemViewModel : BaseViewModel
    {
        public CDWithProperties Model { get; set; }
        public string ReasonType { get; set; }
    }
}
