/*
 * MVC controller for the vehicle page. It sets the view title to "Vehicle" and renders the default
 * Index view with no model.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Net.Sockets;
using Kendo.Mvc;
using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;
using System.ComponentModel.DataAnnotations;
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;

namespace TORSATRA.Web.Controllers
{
    public class VehicleController : BaseController
    {
        public ActionResult Index()
        {
            ViewBag.Title = "Vehicle";
            return View();
        }
    }
}
