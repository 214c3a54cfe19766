/*
 * Carries the data of the transfer pages. TransferSelectPatientViewModel holds the VISN, the
 * facility list and the patient search used to pick a patient. TransferViewModel holds the
 * request, its pick lists and its disposition. Both are plain auto-properties on BaseViewModel
 * with no logic. Nothing here validates a value, fills one field from another or keeps paired
 * fields in step; any of that happens in the code that sets and reads them.
 */
using System;
using System.Collections.Generic;
using MinoTia.HL7.ITS;
using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// Finding the patient of a transfer request at a facility of a VISN.
    /// </summary>
    public class TransferSelectPatientViewModel : BaseViewModel
    {
        public string VisnExtension { get; set; }
        public string VisnRoot { get; set; }
        public string VisnNumber { get; set; }
        /// <summary>
        /// FacilityIdParam and SelectedFacilityId are separate strings, and nothing here copies one
        /// into the other.
        /// </summary>
        public string FacilityIdParam { get; set; }
        public bool IsGoBackHomePage { get; set; }
        /// <summary>
        /// Like the other reference properties, this starts out null rather than empty until the
        /// code building the model assigns it.
        /// </summary>
        public List<Facility> FacilityList { get; set; }
        public string SelectedFacilityId { get; set; }
        /// <summary>An SSN, by which the chosen patient is found.</summary>
        public string SelectedPatientId { get; set; }
        public string PatientSearchText { get; set; }
        public List<Patient> PatientList { get; set; }
    }

    /// <summary>
    /// A transfer request: its patient, facility, contract, priority, specialty, dates and texts,
    /// and its disposition; the Selected* fields are what the forms post, the *Name fields what the
    /// result pages show.
    /// </summary>
    public class TransferViewModel : BaseViewModel
    {
        public string VisnExtension { get; set; }
        public string VisnRoot { get; set; }
        public Visn Visn { get; set; }
        public string Region { get; set; }
        public string FacilityIdParam { get; set; }
        public bool IsGoBackHomePage { get; set; }
        public string Message { get; set; }
        public string DisplayFacilityMessage { get; set; }
        public string DisplaySSNMessage { get; set; }
        public string StyleDisabled { get; set; }
        public string ButtonCancel { get; set; }
        public bool IsAddTransfer { get; set; }
        public bool IsVistaValidated { get; set; }
        public bool IsNationalWaitList { get; set; }
        public bool IsValidFinalizeTranfer { get; set; }
        public string ExtensionFacilityId { get; set; }
        public string RootFacilityId { get; set; }
        public string ExtensionPatientId { get; set; }
        public string RootPatientId { get; set; }
        /// <summary>
        /// This is the HL7 instance identifier. TransferRequestIdExtension and
        /// TransferRequestIdRoot below are independent strings, so setting the II does not set
        /// them, nor the reverse.
        /// </summary>
        public II TransferRequestId { get; set; }
        public string TransferRequestIdExtension { get; set; }
        public string TransferRequestIdRoot { get; set; }
        public List<Facility> FacilityList { get; set; }
        /// <summary>
        /// Three coded pick lists are CDList while SpecialityList is a List&lt;CD&gt;, so code that
        /// fills or reads them must use the matching type.
        /// </summary>
        public CDList ContractList { get; set; }
        public CDList DispositionList { get; set; }
        public CDList EraList { get; set; }
        public CDList GenderList { get; set; }
        public List<CD> SpecialityList { get; set; }
        public string PatientName { get; set; }
        public string PatientSSN { get; set; }
        public string PatientGender { get; set; }
        public string SCRating { get; set; }
        public string FacilityName { get; set; }
        /// <summary>
        /// These are nullable, so an unset request or admission date is null. DispositionDate below
        /// is not nullable and reads DateTime.MinValue until assigned.
        /// </summary>
        public DateTime? RequestedDate { get; set; }
        public DateTime? LocationAdmissionDate { get; set; }
        public DateTime DispositionDate { get; set; }
        /// <summary>
        /// These are the dates as posted text. Nothing here parses them into RequestedDate,
        /// LocationAdmissionDate or DispositionDate, so the text and the DateTime forms can differ.
        /// </summary>
        public string SelectedRequestedDate { get; set; }
        public string SelectedLocationAdmissionDate { get; set; }
        public string SelectedDispositionDate { get; set; }
        public string SelectedAdmissionFacilityId { get; set; }
        /// <summary>
        /// These are the codes of the chosen entries. The matching *Name properties are set
        /// separately, so a code and its name agree only if the setter looks the name up.
        /// </summary>
        public string SelectedContractCode { get; set; }
        public string SelectedDispositionCode { get; set; }
        public string SelectedEraCode { get; set; }
        public string SelectedSpecialityCode { get; set; }
        public string Diagnosis { get; set; }
        public string CurrentLocation { get; set; }
        public string Comments { get; set; }
        public string DischargeComment { get; set; }
        public string SelectedContractName { get; set; }
        public string SelectedEraName { get; set; }
        public string SelectedSpecialtyName { get; set; }
        public string SelectedFacilityName { get; set; }
        public string SelectedGenderName { get; set; }
        public string SelectedDispositionName { get; set; }
        public string SelectedAdmissionFacilityName { get; set; }
        public string RequestDateTime { get; set; }
        public string RecordNumber { get; set; }
    }
}
