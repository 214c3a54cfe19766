/*
 * Shows and edits the marquee text stored for the signed-in user's domain. The GET Index reads the
 * stored text and decodes it for the edit view. ChangeMarquee sanitizes the posted text, saves it
 * and shows it on the Saved view, and the posted Index only redirects back to the GET. Each action
 * brackets its work with trace entry and exit calls that share one start time.
 */
using System;
using System.Web.Mvc;
using MinoTia.Tracing;
using System.Reflection;
using TORSATRA.Facade;
using TORSATRA.Web.Models;
using TORSATRA.Web.Controllers.Shared;
using Microsoft.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// Request validation is off for every action here, so marquee markup is bound as posted;
    /// SanitizeHtml in ChangeMarquee is the filtering step shown before the text is stored.
    /// </summary>
    [ValidateInput(false)]
    public class MaintainMarqueeController : BaseController
    {
        [ReadPermissionAuthFilter]
        public ActionResult Index()
        {
            // The same start time goes to Entry and Exit, and the finally block writes the Exit
            // record even when building the view throws.
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            try
            {
                var model = new MaintainMarqueeModel();
                AntiXssEncoder antiXss = new AntiXssEncoder();
                // Stored text is passed through AntiXssEncoder.Decode and then CssDecode, the same
                // CssDecode that ChangeMarquee applies after saving, so the edit view and the
                // Saved view show it alike.
                model.MarqueeText = antiXss.Decode(FacadeManager.ConfigurationInterface.GetMarquee(loggedUser.Domain));
                model.MarqueeText = HtmlSanitizerUtility.Instance.CssDecode(model.MarqueeText);
                model.LoggedUser = loggedUser;

                return View(model);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        [HttpPost]
        [ReadPermissionAuthFilter]
        public ActionResult Index(MaintainMarqueeModel model)
        {
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            try
            {
                // The posted model is ignored; the redirect makes the browser request the GET
                // Index again, which reloads the saved text.
                return this.RedirectToAction(act => act.Index());
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }
        
        [UpdatePermissionAuthFilter]
        [HttpPost]
        public ActionResult ChangeMarquee(MaintainMarqueeModel model)
        {
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            try
            {
                HtmlSanitizerUtility htmlSanitizerUtility = HtmlSanitizerUtility.Instance;
                string cleanMarqueeCodes = htmlSanitizerUtility.SanitizeHtml(model.MarqueeText);
                // The sanitized string, not the raw post, is what gets saved and then redisplayed.
                FacadeManager.ConfigurationInterface.SaveMarquee(cleanMarqueeCodes, loggedUser.Domain);
                model.MarqueeText = htmlSanitizerUtility.CssDecode(cleanMarqueeCodes);
                model.LoggedUser = loggedUser;
                

                return View("Saved", model);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }        
    }
}
