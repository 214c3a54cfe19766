/*
 * Drives the transfer request pages through a signed-in Browser on the shared web application,
 * posting the form fields the pages post. Each test starts on the transfer requests page, reached
 * from the administration menu. Search posts a patient search for the head office facility, and
 * Request builds the add and edit form for one patient, with extra fields appended. A request is
 * added after a search, is then listed nationally, and once finalized with a disposition it leaves
 * that list.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace TORSATRA.Tests
{
    /// <summary>
    /// Transfer requests from the administration menu, for the user's VISN and facility (Head
    /// Office, VISN 1): finding the patient, adding, editing and finalizing a request.
    /// </summary>
    [Collection("web")]
    public class TransferTests
    {
        /// <summary>
        /// Used both as the user's facility and as the facility of the request; another facility's
        /// id is refused below.
        /// </summary>
        const string HeadOffice = "6f1c2a9e-3b4d-4e5f-8a7b-1c2d3e4f5a6b";
        readonly Browser browser;

        public TransferTests(WebApp app)
        {
            browser = new Browser(app);
            // Sign-in answers with a redirect.
            Assert.Equal(HttpStatusCode.Found, browser.SignIn().StatusCode);
            browser.Open("Admin");
            browser.Open(browser.Link("Transfer requests"));
        }

        string Search(string text)
        {
            // The head office is the chosen facility, and only the search text changes between
            // calls.
            return browser.Submit("Transfer", "VisnExtension=visn-1", "VisnRoot=TORSATRA", "FacilityIdParam=" + HeadOffice, "IsGoBackHomePage=True", "SelectedFacilityId=" + HeadOffice, "PatientSearchText=" + text);
        }

        static string[] Request(params string[] more)
        {
            // Fixed patient, contract, specialty and requested-date fields; the caller's fields,
            // such as the facility, are appended after them.
            return new[]
            {
                "VisnExtension=visn-1", "VisnRoot=TORSATRA", "FacilityIdParam=" + HeadOffice, "IsGoBackHomePage=True", "RootFacilityId=TORSATRA",
                "RootPatientId=TORSATRA", "ExtensionPatientId=patient-4", "PatientName=Senanayake, Nuwan", "PatientGender=M", "SCRating=0",
                "SelectedContractCode=COMMUNITY", "SelectedEraCode=Other", "SelectedSpecialityCode=PSY", "IsNationalWaitList=true",
                "SelectedRequestedDate=12/01/2026", "RequestedDate=12/01/2026", "CurrentLocation=Asiri Hospital",
            }.Concat(more).ToArray();
        }

        [Fact]
        public void Patients_are_found_by_ssn_initial_and_last_four_or_last_name_and_an_empty_search_is_refused()
        {
            Assert.Contains("The search text is too short", Search(""));
            // with the placeholder facility still chosen, the add page asks for the facility
            Assert.Contains("display:block\">Choose the facility of the request.", browser.Submit("Transfer", "VisnExtension=visn-1", "VisnRoot=TORSATRA", "FacilityIdParam=" + HeadOffice, "IsGoBackHomePage=True", "SelectedFacilityId=Responsible facility", "PatientSearchText=444-55-6666"));
            browser.Open(browser.Link("Another patient"));
            // A partial last name matches both seeded patients, shown by their SSNs. A full SSN
            // shows one patient, and a last-name initial with the last four digits shows the
            // other.
            var both = Search("Sena");
            Assert.Contains("value=\"444-55-6666\"", both);
            Assert.Contains("value=\"555-66-1234\"", both);
            Assert.Contains("value=\"Senanayake, Nuwan\"", Search("444-55-6666"));
            browser.Open(browser.Link("Another patient"));
            Assert.Contains("value=\"Senaratne, Sanduni\"", Search("S1234"));
        }

        [Fact]
        public void A_request_is_added_seen_nationally_edited_and_finalized()
        {
            // The SSN without dashes also finds the patient. Adding the request for a facility
            // other than the head office is refused with a message.
            Search("444556666");
            Assert.Contains("You are not allowed to make changes at Kandy Depot.", browser.Submit("Transfer/AddTranfer", Request("ExtensionFacilityId=7a2b3c4d-5e6f-4a1b-8c2d-3e4f5a6b7c8d")));
            // The search is run again so that the next add, like the first, follows a patient
            // search.
            Search("444556666");

            var added = browser.Submit("Transfer/AddTranfer", Request("ExtensionFacilityId=" + HeadOffice, "Diagnosis=Asthma"));
            // The added request shows the specialty's full name, the requested date with its time,
            // and the diagnosis.
            Assert.Matches("Specialty</td><td>PSYCHIATRY</td>(.|\\n)*Requested</td><td>12/01/2026 00:00</td>(.|\\n)*Diagnosis</td><td>Asthma</td>", added);
            Assert.Contains("Facility</td><td>Head Office</td>", added);
            // Both links are read from the page of the added request before other pages are
            // opened.
            var editLink = browser.Link("Edit the request");
            var finalizeLink = browser.Link("Finalize the request");
            // The new request appears in the national and regional list.
            Assert.Matches("<td>1</td><td>1</td><td>HQ</td><td>Senanayake, Nuwan</td><td>PSYCHIATRY</td>", browser.Open("NationalAndRegional"));

            var edit = browser.Open(editLink);
            // The request's id extension is read from the edit form's hidden field; the edit and
            // finalize posts need it along with the fixed root.
            var id = Regex.Match(edit, "name=\"TransferRequestIdExtension\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            Assert.Contains("value=\"Asthma\"", edit);
            var edited = browser.Submit("Transfer/EditTransfer", Request("ExtensionFacilityId=" + HeadOffice, "Diagnosis=Severe asthma", "TransferRequestIdRoot=TORSATRA", "TransferRequestIdExtension=" + id));
            Assert.Contains("Diagnosis</td><td>Severe asthma</td>", edited);

            browser.Open(finalizeLink);
            string[] disposition = { "VisnExtension=visn-1", "VisnRoot=TORSATRA", "FacilityIdParam=" + HeadOffice, "TransferRequestIdRoot=TORSATRA", "TransferRequestIdExtension=" + id,
                "RootFacilityId=TORSATRA", "ExtensionFacilityId=" + HeadOffice, "RootPatientId=TORSATRA", "ExtensionPatientId=patient-4", "SelectedDispositionDate=12/05/2026 10:00" };
            // An OtherComment disposition without a comment is refused. The admission disposition
            // with the head office as admitting facility finalizes the request.
            Assert.Contains("You must enter a comment for this disposition.", browser.Submit("Transfer/FinalizeTransfer", disposition.Concat(new[] { "SelectedDispositionCode=OtherComment", "SelectedAdmissionFacilityId=00000000-0000-0000-0000-000000000000" }).ToArray()));
            var finalized = browser.Submit("Transfer/FinalizeTransfer", disposition.Concat(new[] { "SelectedDispositionCode=VAAdmission", "SelectedAdmissionFacilityId=" + HeadOffice }).ToArray());
            Assert.Matches("Disposition</td><td>Admitted to a VA facility</td>(.|\\n)*Admitted at</td><td>Head Office</td>", finalized);
            // A finalized request no longer shows in the national list.
            Assert.DoesNotContain("Senanayake, Nuwan", browser.Open("NationalAndRegional"));
        }
    }
}
