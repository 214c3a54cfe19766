/*
 * Web API endpoints for payments against bills, all going through BillPaymentMgt. It offers a grid
 * read filtered by bill header id with Kendo paging, a plain list of all payments, and a single
 * lookup that answers 404 when nothing is found. Two post overloads set the creator from the
 * signed-in user before the payment is added. One of them also passes a cheque id, and its 201
 * body carries only the new payment's Id instead of the whole record.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Kendo.Mvc;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class BillPaymentsController : ApiController
    {
        public DataSourceResult GetBillPayments([System.Web.Http.ModelBinding.ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request, long headerId)
        {
            // Only Id, PaymentMethodId, Amount, BillHeaderId and PaymentDate are copied into each
            // response object, and the request then pages and filters them.
            return new BillPaymentMgt().GetByHeaderId(headerId).Select(x => new BillPayment
            {
                Id = x.Id,
                PaymentMethodId = x.PaymentMethodId,
                Amount = x.Amount,
                BillHeaderId = x.BillHeaderId,
                PaymentDate = x.PaymentDate
            }).ToDataSourceResult(request);
        }
        public List<BillPayment> GetAll()
        {
            return new BillPaymentMgt().GetAll().Select(x => new BillPayment
            {
                Id = x.Id,
                PaymentMethodId = x.PaymentMethodId,
                Amount = x.Amount,
                BillHeaderId = x.BillHeaderId,
                PaymentDate = x.PaymentDate
            }).ToList();
        }
        public BillPayment GetBillPayment(int id)
        {
            BillPayment item = new BillPaymentMgt().GetById(id);
            if (item == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }
            return item;
        }
        public HttpResponseMessage PostBillPayment(BillPayment item)
        {
            if (ModelState.IsValid)
            {
                // The creator id comes from the authenticated identity and replaces whatever the
                // client sent.
                item.CreatedUserId = User.Identity.GetUserId();
                item = new BillPaymentMgt().Add(item);
                var response = Request.CreateResponse(HttpStatusCode.Created, new DataSourceResult() { Data = new[] { item }, Total = 1 });
                response.Headers.Location = new System.Uri(Url.Link("DefaultApi", new { id = item.Id }));
                return response;
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
        /// <summary>
        /// chequeId is a simple type, so Web API binds it from the request URI, and its presence
        /// selects this overload. It is passed to BillPaymentMgt.Add along with the payment. Unlike
        /// the other post, the response Data holds only item.Id.
        /// </summary>
        public HttpResponseMessage PostBillPayment(BillPayment item, int chequeId)
        {
            if (ModelState.IsValid)
            {
                item.CreatedUserId = User.Identity.GetUserId();
                item = new BillPaymentMgt().Add(item, chequeId);
                var response = Request.CreateResponse(HttpStatusCode.Created, new DataSourceResult() { Data = new[] { item.Id }, Total = 1 });
                response.Headers.Location = new System.Uri(Url.Link("DefaultApi", new { id = item.Id }));
                return response;
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
