/*
 * Runs the site options controller's evacuation action directly against the test database.
 * HttpContext.Current is set to a request signed in as admin. The logged-user filter is run by
 * hand before the action, so the controller has its user when the action runs. The action is
 * called twice, and the checks then read the waiting list through the facade and its store.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using TORSATRA.Facade;
using TORSATRA.Facade.Services;
using TORSATRA.Web.Controllers;
using TORSATRA.Web.Models;
using Xunit;

namespace TORSATRA.Tests
{
    /// <summary>
    /// The evacuation mode puts the facility's active patients on the waiting list as evacuation
    /// patients, once each: a patient already on it is refused by the workflow and marked instead.
    /// </summary>
    public class EvacuationTests : TestDatabase
    {
        [Fact]
        public void Evacuation_puts_each_active_patient_once_on_the_waiting_list_as_an_evacuation_patient()
        {
            HttpContext.Current = Request("http://localhost/SiteOptions/EvacuationConfirmation", null, new Claim(ClaimTypes.Name, "admin"));
            var controller = new SiteOptionsController();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new RouteData(), controller);
            var action = new ReflectedControllerDescriptor(typeof(SiteOptionsController)).FindAction(controller.ControllerContext, "EvacuationConfirmation");
            // The filter runs outside the MVC pipeline, so the test builds the action context
            // itself from the controller's context and the action found by name.
            new BaseController.LoggedUserFilterAttribute().OnActionExecuting(new ActionExecutingContext(controller.ControllerContext, action, new Dictionary<string, object>()));

            Assert.False(FacadeManager.ADTInterface.GetWaitingListItem(null, "patient-transfer-3").IsEvacuationPatient);
            controller.EvacuationConfirmation(new SiteOptionsViewModel { IsEvacuation = true });
            // The second call must add nothing: each patient stays on the list once, with the flag
            // set.
            controller.EvacuationConfirmation(new SiteOptionsViewModel { IsEvacuation = true });

            foreach (var patient in new[] { "patient-transfer-3", "patient-4" })
            {
                Assert.True(FacadeManager.ADTInterface.GetWaitingListItem(null, patient).IsEvacuationPatient);
                // patient-transfer-3 starts on the list unflagged, so a count of one shows it was
                // marked rather than added again.
                Assert.Equal(1, FacadeStore.Current.Read(s => s.WaitingList.Count(x => x.Patient.Id.extension == patient)));
            }
        }
    }
}
