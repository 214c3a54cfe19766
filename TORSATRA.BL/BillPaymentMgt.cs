/*
 * Reads and writes bill payment rows, soft-deleting them by stamping DeletedDateTime, and keeps
 * two derived totals in step: each bill header's PaidAmount and, for cheque payments, each
 * cheque's UtilizedAmount. Every public method opens its own TORSATRATenantEntities context, so
 * the entities it returns are detached from it. Writes that touch a cheque link run inside a
 * database transaction. The totals are then rebuilt by CalculatePaidAmount and
 * CalculateChequeUtilized, each in a fresh context that sees only committed rows. Reads skip
 * soft-deleted rows, except GetById, which returns a row whether or not it is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORSATRA.Entity.Enum;
using TORSATRA.Entity.TORSATRATenant;

namespace TORSATRA.BL
{
    public class BillPaymentMgt
    {
        public List<BillPayment> GetAll()
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var query = context.BillPayments.Where(x => x.DeletedDateTime == null);

                return BindNotMapped(query.ToList());
            }
        }

        public List<BillPayment> GetByHeaderId(long id)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var query = context.BillPayments.Where(x => x.BillHeaderId == id && x.DeletedDateTime == null);

                return BindNotMapped(query.ToList());
            }
        }

        public BillPayment GetById(int id)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var obj = context.BillPayments.FirstOrDefault(x => x.Id == id);

                // FirstOrDefault yields null when no row has this id; wrapping it in a one-item
                // list keeps First from throwing, so the method returns null in that case.
                return BindNotMapped(new List<BillPayment> { obj }).First();
            }
        }

        public BillPayment Add(BillPayment item)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                // The creation stamp is taken from DateTime.Now here and overwrites any value the
                // caller supplied.
                item.CreatedDateTime = DateTime.Now;
                context.BillPayments.Add(item);
                context.SaveChanges();
            }
            // Runs after the context is disposed, so the header total is recomputed from the saved
            // rows, including this one.
            CalculatePaidAmount(item.BillHeaderId);
            return item;
        }

        public BillPayment Add(BillPayment item, int chequeId)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    item.CreatedDateTime = DateTime.Now;
                    context.BillPayments.Add(item);
                    // This first save assigns item.Id, which the cheque link below needs as its
                    // BillPaymentId.
                    context.SaveChanges();

                    var chequeMapping = new BillPaymentCheque()
                    {
                        BillPaymentId = item.Id,
                        ChequeId = chequeId,
                        CreatedDateTime = DateTime.Now,
                        CreatedUserId = item.CreatedUserId
                    };
                    context.BillPaymentCheques.Add(chequeMapping);
                    context.SaveChanges();

                    var cheque = context.Cheques.Find(chequeId);
                    // This is an interim increment inside the transaction. CalculateChequeUtilized
                    // below replaces it with a sum over all live links; for example, links to
                    // payments of 200 and 300 give 500.
                    cheque.UtilizedAmount += item.Amount;
                    context.SaveChanges();
                    // Until Commit, the payment, its link and the cheque change are rolled back
                    // together if any save throws.
                    transaction.Commit();
                }
            }
            CalculatePaidAmount(item.BillHeaderId);
            CalculateChequeUtilized(chequeId);
            return item;
        }

        public BillPayment Delete(BillPayment item, string userId)
        {
            int chequeId = 0;
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    item.DeletedDateTime = DateTime.Now;
                    item.DeletedUserId = userId;
                    // The passed entity is attached as Modified, so every one of its columns is
                    // written back, not only the delete stamp.
                    context.Entry(item).State = System.Data.Entity.EntityState.Modified;
                    context.SaveChanges();

                    // Cheque payments carry a cheque link; its cheque id is captured here so the
                    // cheque total can be rebuilt after commit.
                    if (item.PaymentMethodId == (int)PaymentTypeEnum.Cheque)
                    {
                        // First throws when the payment has no matching link, which leaves the
                        // transaction uncommitted.
                        chequeId = item.BillPaymentCheques.First(x => x.BillPaymentId == item.Id).ChequeId;
                    }

                    transaction.Commit();
                }
            }

            CalculatePaidAmount(item.BillHeaderId);
            if (item.PaymentMethodId == (int)PaymentTypeEnum.Cheque)
            {
                // chequeId stays 0 for non-cheque payments, so this recalculation is guarded by
                // the same payment-method check.
                CalculateChequeUtilized(chequeId);
            }
            return item;
        }

        private List<BillPayment> BindNotMapped(List<BillPayment> items)
        {
            foreach (var x in items)
            {
            }

            return items;
        }

        public bool CalculatePaidAmount(long id)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {

                var header = context.BillHeaders.Find(id);

                var query = context.BillPayments.Where(x => x.BillHeaderId == id && x.DeletedDateTime == null);
                // Sums live payments only, and the Any guard gives 0 for a header with none. For
                // example, payments of 100 and 50 with the 50 soft-deleted give a PaidAmount of
                // 100.
                header.PaidAmount = query.Any() ? query.Sum(x => x.Amount) : 0;

                context.Entry(header).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
                return true;
            }
        }

        public bool CalculateChequeUtilized(int id)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {

                var item = context.Cheques.Find(id);

                // The nullable cast lets Sum yield null when no links match, and ?? turns that
                // into 0. A link counts only if neither it nor its payment is soft-deleted.
                item.UtilizedAmount = context.BillPaymentCheques.Where(x => x.ChequeId == id && x.DeletedDateTime == null && x.BillPayment.DeletedDateTime == null)
                                            .Sum(x => (decimal?)x.BillPayment.Amount) ?? 0;

                context.Entry(item).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
                return true;
            }
        }
    }
}
