/*
 * Maps the facility services' bed-clean record onto the bed manager's operation object as an
 * extension method.
 */
using TORSATRA.Facade.Data;
using TORSATRA.ServicesWrapper.BMService;

namespace TORSATRA.Facade.Translators
{
    /// <summary>
    /// The facility services' objects as the bed manager's operations take them.
    /// </summary>
    public static class Translators
    {
        public static BedCleaningOperation ToDataContract(this BedClean bedClean)
        {
            // Only the identifier's extension goes into Id, so the II's root is not carried over.
            // The people and times are copied field for field. A null bedClean throws
            // NullReferenceException at bedClean.Id.
            return new BedCleaningOperation
            {
                Id = bedClean.Id.extension,
                AcceptedBy = bedClean.AcceptedBy,
                AcceptedDate = bedClean.AcceptedDate,
                CompletedBy = bedClean.CompletedBy,
                CompletedDate = bedClean.CompletedDate,
                LastEditedBy = bedClean.LastEditedBy,
                LastEditDate = bedClean.LastEditDate,
            };
        }
    }
}
