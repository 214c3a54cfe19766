/*
 * Carries the filter choices, paging values and log entries for a job log listing. The filter
 * lists hold selectable sites, retrieval methods, data types and statuses. Each Retrieve property
 * reads from and appends to the shared DataTypes list. The two date strings are parsed into
 * DateTime fields and fall back to the current time when parsing fails. FilterCheckBoxLines works
 * out how many rows the checkbox filter block needs from the sizes of the lists.
 */
using System;
using System.Collections.Generic;
using TORSATRA.Utils;
using TORSATRA.VistaIntegration.FacadeContracts.Admin;
using TORSATRA.Web.App_GlobalResource;
using TORSATRA.Web.Models.Shared;
using MinoTia.Tracing;

namespace TORSATRA.Web.Models
{
    public class AuditViewModel : BaseViewModel
    {
        public AuditViewModel()
            : base()
        {
            // Only DataTypes is created here, because the Retrieve getters and setters use it
            // directly. VistaSites, RetrievalMethods and Status stay null until assigned. If
            // DataTypes is later set to null, every Retrieve property throws.
            DataTypes = new List<SelectableEnum<VistaDataType>>();
        }
        public List<SelectableSite> VistaSites { get; set; }
        public List<SelectableEnum<DataRetrievalMethod>> RetrievalMethods { get; set; }
        public List<SelectableEnum<VistaDataType>> DataTypes { get; set; }
        public List<SelectableEnum<JobStatus>> Status { get; set; }

        /// <summary>
        /// The getter returns the first DataTypes entry whose EnumValue is HospitalLocation, or
        /// null if there is none. The setter appends whatever value it gets without checking its
        /// EnumValue. Setting it twice leaves two entries, and the getter still returns the first
        /// one. Each Retrieve property below follows this same pattern for its own VistaDataType.
        /// </summary>
        public SelectableEnum<VistaDataType> RetrieveHospitalLocation
        {
            get
            {
                return DataTypes.Find(s => s.EnumValue == VistaDataType.HospitalLocation);
            }
            set
            {
                DataTypes.Add(value);
            }
        }
        public SelectableEnum<VistaDataType> RetrievePatient
        {
            get
            {
                return DataTypes.Find(s => s.EnumValue == VistaDataType.Patient);
            }
            set
            {
                DataTypes.Add(value);
            }
        }
        public SelectableEnum<VistaDataType> RetrieveRoomBed
        {
            get
            {
                return DataTypes.Find(s => s.EnumValue == VistaDataType.RoomBed);
            }
            set
            {
                DataTypes.Add(value);
            }
        }
        public SelectableEnum<VistaDataType> RetrieveWardLocation
        {
            get
            {
                return DataTypes.Find(s => s.EnumValue == VistaDataType.WardLocation);
            }
            set
            {
                DataTypes.Add(value);
            }
        }
        public SelectableEnum<VistaDataType> RetrieveOrderableItem
        {
            get
            {
                return DataTypes.Find(s => s.EnumValue == VistaDataType.OrderableItem);
            }
            set
            {
                DataTypes.Add(value);
            }
        }
        public SelectableEnum<VistaDataType> RetrieveSpecialty
        {
            get
            {
                return DataTypes.Find(s => s.EnumValue == VistaDataType.Specialty);
            }
            set
            {
                DataTypes.Add(value);
            }
        }
        public SelectableEnum<VistaDataType> RetrieveTreatingSpecialty
        {
            get
            {
                return DataTypes.Find(s => s.EnumValue == VistaDataType.TreatingSpecialty);
            }
            set
            {
                DataTypes.Add(value);
            }
        }
        public SelectableEnum<VistaDataType> RetrieveFacilityMovementType
        {
            get
            {
                return DataTypes.Find(s => s.EnumValue == VistaDataType.FacilityMovementType);
            }
            set
            {
                DataTypes.Add(value);
            }
        }
        public SelectableEnum<VistaDataType> RetrieveADT
        {
            get
            {
                return DataTypes.Find(s => s.EnumValue == VistaDataType.ADT);
            }
            set
            {
                DataTypes.Add(value);
            }
        }
        public SelectableEnum<VistaDataType> RetrieveMedicalCenterDivision
        {
            get
            {
                return DataTypes.Find(s => s.EnumValue == VistaDataType.MedicalCenterDivision);
            }
            set
            {
                DataTypes.Add(value);
            }

        }
        /// <summary>
        /// The WaitingList entry is found the same way. Because the setter appends, the order in
        /// which the Retrieve setters run decides the order of DataTypes.
        /// </summary>
        public SelectableEnum<VistaDataType> RetrieveWaitingList
        {
            get
            {
                return DataTypes.Find(s => s.EnumValue == VistaDataType.WaitingList);
            }
            set
            {
                DataTypes.Add(value);
            }

        }
        #region Filter Info
        public string SelectedPeriod { get; set; }

        /// <summary>
        /// The hour, minute and second strings are stored apart from StartDateTime, and this class
        /// never merges them into it.
        /// </summary>
        public string HourStartDateSelected { get; set; }
        public string MinuteStartDateSelected { get; set; }
        public string SecondStartDateSelected { get; set; }
        public DateTime StartDateTime { get; set; }
        /// <summary>
        /// The getter formats with the Strings.USDate resource pattern. The setter uses
        /// DateTime.Parse under the current culture. Any exception, including from a null or empty
        /// string, is swallowed and StartDateTime becomes DateTime.Now, so bad input silently turns
        /// into the present moment.
        /// </summary>
        public string StartDateTimeString
        {      
            get
            {
                return StartDateTime.ToString(Strings.USDate);
            }
            set
            {

                // The trace call runs on every assignment, before parsing.
                IWTrace.Trace();
                try
                {

                    StartDateTime = DateTime.Parse(value);

                }
                catch
                {

                    StartDateTime = DateTime.Now;
                    
                }
            }
        }

        public string HourEndDateSelected { get; set; }
        public string MinuteEndDateSelected { get; set; }
        public string SecondEndDateSelected { get; set; }

        public DateTime EndDateTime { get; set; }
        /// <summary>
        /// This works the same way as StartDateTimeString: it formats with USDate on read, and on a
        /// failed parse it sets EndDateTime to DateTime.Now. Nothing here checks that the end is
        /// after the start.
        /// </summary>
        public string EndDateTimeString
        {
            get
            {
                return EndDateTime.ToString(Strings.USDate);
            }
            set
            {

                IWTrace.Trace();
                try
                {

                    EndDateTime = DateTime.Parse(value);
                }
                catch
                {

                    EndDateTime = DateTime.Now;
                }
            }
        }

        #endregion        

        /// <summary>
        /// LogEntries has no default, so it is null until assigned.
        /// </summary>
        public IList<JobLogModel> LogEntries { get; set; }

        /// <summary>
        /// PageSize and CurrentPage are zero unless set, and this class does no range checks on
        /// them.
        /// </summary>
        public int PageSize { get; set; }

        public int CurrentPage { get; set; }

        /// <summary>
        /// Returns the largest count among VistaSites, RetrievalMethods and DataTypes, counting a
        /// null list as 0. Status is not included. For example, with 3 sites, 2 methods and 11 data
        /// types, the first comparison keeps 3 and the second keeps 11.
        /// </summary>
        public int FilterCheckBoxLines
        {

            get
            {

                IWTrace.Trace();

                int vistaSitesCount = (VistaSites != null) ? VistaSites.Count : 0;
                int retrievalMethodsCount = (RetrievalMethods != null) ? RetrievalMethods.Count : 0;
                int dataTypesCount = (DataTypes != null) ? DataTypes.Count : 0;
                int lines = 0;
                lines = (vistaSitesCount >= retrievalMethodsCount) ? vistaSitesCount : retrievalMethodsCount;
                lines = (lines >= dataTypesCount) ? lines : dataTypesCount;                
                return lines;
            }

        }

        public string FilterButton { get; set; }

        public string OtherPageButton { get; set; }

        #region Previous Filter Info

        /// <summary>
        /// The previous filter values are kept as plain strings, apart from the current selections
        /// and date fields. They are neither parsed nor validated here.
        /// </summary>
        public string PreviousFilterVistaSiteId { get; set; }

        public string PreviousFilterDataType { get; set; }

        public string PreviousFilterRetrievalMethod { get; set; }

        public string PreviousFilterSelectedPeriod { get; set; }

        public string PreviousFilterStartDateTimeString { get; set; }

        public string PreviousFilterEndDateTimeString { get; set; }

        #endregion

    }
}
