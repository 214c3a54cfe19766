/*
 * Web API endpoints for vehicles: a Kendo grid read, a plain list, a lookup by id and creation.
 * Reads go through VehicleMgt and copy only some fields into new Vehicle objects. Creation records
 * the current user as creator and answers in the shape a Kendo data source reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using TORSATRA.Entity.TORSATRATenant;
using TORSATRA.BL;
using System.Linq.Expressions;
using Microsoft.AspNet.Identity;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class VehiclesController : ApiController
    {
        public DataSourceResult GetVehicles([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request)
        {
            List<Vehicle> carriers = new VehicleMgt().GetAll().ToList();

            // The grid rows carry only Id, No and Description, so any other vehicle property is
            // left at its default.
            var result = carriers.Select(x => new Vehicle
            {
                Id = x.Id,
                No = x.No,
                Description = x.Description
            }
                            );
            return result.ToDataSourceResult(request);
        }

        /// <summary>
        /// Lighter than the grid read: only Id and No are copied, and Description is left out.
        /// </summary>
        public List<Vehicle> GetAll()
        {
            return new VehicleMgt().GetAll().ToList().Select(x => new Vehicle
                                                    {
                                                        Id = x.Id,
                                                        No = x.No
                                                    }
                                                    ).ToList();
        } 

        public Vehicle GetVehicle(int id)
        {
            Vehicle carrier = new VehicleMgt().GetById(id);
            if (carrier == null)
            {
                // An unknown id becomes a 404 response.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return carrier;
        }

        public HttpResponseMessage PostVehicle(Vehicle vehicle)
        {
            if (ModelState.IsValid)
            {
                // The creator id is taken from the signed-in identity before Add, so any value the
                // client posted is overwritten.
                vehicle.CreatedUserId = User.Identity.GetUserId();
                vehicle = new VehicleMgt().Add(vehicle);
                // The vehicle returned by Add is wrapped in a one-row DataSourceResult with Total
                // 1, which is the form a Kendo grid expects after a create.
                var result = new DataSourceResult() { Data = new[] { vehicle }, Total = 1 };
                HttpResponseMessage response = Request.CreateResponse<DataSourceResult>(HttpStatusCode.Created, result);

                // The Location header of the 201 response points to the new vehicle through the
                // DefaultApi route and its id.
                response.Headers.Location = new Uri(Url.Link("DefaultApi", new { id = vehicle.Id }));

                return response;
            }
            else
            {
                // If the model is invalid, nothing is saved and the ModelState errors come back
                // with a 400.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        } 
                
    }
}
