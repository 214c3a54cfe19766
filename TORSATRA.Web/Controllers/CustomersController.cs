/*
 * Exposes customers over Web API to signed-in users. GetAll returns a short list holding only
 * identity, names and AreaId. The grid read also copies phone, mobile, fax, email and address,
 * then applies the Kendo request. POST stamps the caller's user id and saves through
 * CustomerMgt.CreateCustomer. It answers 201 with the returned customer as a one-row
 * DataSourceResult and a Location link.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Microsoft.AspNet.Identity;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class CustomersController : ApiController
    {
        // /api/Customers
        public List<Customer> GetAll()
        {
            // Leaves out the contact fields, which stay at their defaults in each returned
            // Customer.
            return new CustomerMgt().GetAll().Select(x => new Customer
                {
                    Id = x.Id,
                    ShortName = x.ShortName,
                    FullName = x.FullName,
                    AreaId = x.AreaId,
                }).ToList();
        }

        // GET: api/Customers
        public DataSourceResult GetCustomers([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request)
        {
            // No fixed order is set; sorting, paging and filtering all come from the grid request.
            return new CustomerMgt().GetAll()
                .Select(x => new Customer
                {
                    Id = x.Id,
                    ShortName = x.ShortName,
                    FullName = x.FullName,
                    AreaId = x.AreaId,
                    Phone = x.Phone,
                    Mobile = x.Mobile,
                    Fax = x.Fax,
                    Email = x.Email,
                    Address = x.Address
                })
                .ToDataSourceResult(request);
        }

        // GET: api/Customers/5
        public Customer GetCustomer(int id)
        {
            // Returns the stored entity directly; a null result becomes a 404 response.
            Customer customer = new CustomerMgt().GetById(id);
            if (customer == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return customer;
        }

        // POST: api/Customers
        public HttpResponseMessage PostCustomer(Customer customer)
        {
            if (ModelState.IsValid)
            {
                customer.CreatedUserId = User.Identity.GetUserId();
                // CreateCustomer's return value replaces the posted object, so the Id in the body
                // and the Location comes from it.
                customer = new CustomerMgt().CreateCustomer(customer);

                var result = new DataSourceResult();
                result.Data = new[] { customer };
                result.Total = 1;

                var response = Request.CreateResponse(HttpStatusCode.Created, result);
                // Builds the link through the DefaultApi route with the saved customer's Id.
                response.Headers.Location = new System.Uri(Url.Link("DefaultApi", new { id = customer.Id }));
                return response;
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
