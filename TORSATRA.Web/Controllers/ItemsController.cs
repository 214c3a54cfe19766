/*
 * Serves items over an authorized Web API. The grid endpoint copies the stored fields into new
 * Item objects. The list endpoint also builds a readable ItemName from the related brand, product,
 * category and unit. Lookup by id returns the stored record or a 404. Creation stamps the caller's
 * id, saves through ItemMgt and returns 201 with the saved row.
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
using Microsoft.AspNet.Identity;
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class ItemsController : ApiController
    {
        public DataSourceResult GetItems([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request)
        {
            // BarCode is copied here but ItemName is not, and no navigation properties are loaded
            // into the projected objects.
            return new ItemMgt().GetAll().Select(x => new Item {Id = x.Id, BrandId = x.BrandId, CategoryId = x.CategoryId, ProductId = x.ProductId, UOMId = x.UOMId, UOMValue = x.UOMValue, UnitsPerCase = x.UnitsPerCase, FreePerUnits = x.FreePerUnits, PurchasePrice = x.PurchasePrice, SalesPrice = x.SalesPrice, WholesalePrice = x.WholesalePrice, BarCode = x.BarCode }).ToDataSourceResult(request);
        }
        public List<Item> GetAll()
        {
            // ItemName joins the brand, product and category short names with the unit value and
            // prices. For example, ABC, Soap, Bar, 100 and g with prices 12.5 and 11 gives "ABC
            // Soap Bar 100.000g 12.50|11.00". Brand, Product, Category and UnitOfMeasure must be
            // non-null for every item. N3 and N2 format with the current culture. BarCode is not
            // copied in this list.
            return new ItemMgt().GetAll().Select(x => new Item { Id = x.Id, BrandId = x.BrandId, CategoryId = x.CategoryId, ProductId = x.ProductId, UOMId = x.UOMId, UOMValue = x.UOMValue, UnitsPerCase = x.UnitsPerCase, FreePerUnits = x.FreePerUnits, PurchasePrice = x.PurchasePrice, SalesPrice = x.SalesPrice, WholesalePrice = x.WholesalePrice, ItemName=x.Brand.ShortName+" "+x.Product.ShortName+" "+x.Category.ShortName+" "+ x.UOMValue.ToString("N3")+x.UnitOfMeasure.ShortName+" "+x.SalesPrice.ToString("N2")+"|"+x.WholesalePrice.ToString("N2") }).ToList();
        }
        public Item GetItem(int id)
        {
            var item = new ItemMgt().GetById(id);
            if (item == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }
            return item;
        }
        public HttpResponseMessage PostItem(Item item)
        {
            if (ModelState.IsValid)
            {
                item.CreatedUserId = User.Identity.GetUserId();
                item = new ItemMgt().Add(item);
                // The client gets back the saved item with its new Id. The Location header points
                // at the DefaultApi route for that Id.
                var response = Request.CreateResponse(HttpStatusCode.Created, new DataSourceResult { Data = new[] { item }, Total = 1 });
                response.Headers.Location = new Uri(Url.Link("DefaultApi", new { id = item.Id }));
                return response;
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
