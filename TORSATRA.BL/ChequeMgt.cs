/*
 * Manages cheque rows and, when a cheque is removed or reversed, the bill payments tied to it
 * through BillPaymentCheque links. Removal is a soft delete that stamps DeletedDateTime and
 * DeletedUserId, and reads skip stamped rows except in GetById. Delete and
 * ReverseChequeTransactions save each changed link and payment inside one transaction. After
 * commit, Delete asks BillPaymentMgt to rebuild the PaidAmount of every affected bill header. Each
 * method uses its own short-lived context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORSATRA.Entity.TORSATRATenant;

namespace TORSATRA.BL
{
    public class ChequeMgt
    {
        public List<Cheque> GetAll()
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var query = context.Cheques.Where(x => x.DeletedDateTime == null);

                return BindNotMapped(query.ToList());
            }
        }


        public List<Cheque> GetByCustomerId(long id)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var query = context.Cheques.Where(x => x.CustomerId == id && x.DeletedDateTime == null);

                return BindNotMapped(query.ToList());
            }
        }

        public Cheque GetById(int id)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var obj = context.Cheques.FirstOrDefault(x => x.Id == id);

                // FirstOrDefault gives null for an unknown id, and First over the one-item list
                // passes that null back instead of throwing.
                return BindNotMapped(new List<Cheque> { obj }).First();
            }
        }

        public Cheque Add(Cheque item)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                item.CreatedDateTime = DateTime.Now;
                context.Cheques.Add(item);
                context.SaveChanges();
                return item;
            }
        }

        /// <summary>
        /// Copies only the six editable fields onto the stored row, so CustomerId, UtilizedAmount
        /// and the audit fields keep their database values whatever the caller sends.
        /// </summary>
        public Cheque Update(Cheque item)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var dbItem = context.Cheques.Find(item.Id);
                dbItem.Bank = item.Bank;
                dbItem.Branch = item.Branch;
                dbItem.Number = item.Number;
                dbItem.ChequeDate = item.ChequeDate;
                dbItem.Amount = item.Amount;
                dbItem.ChequeStatusId = item.ChequeStatusId;

                context.Entry(dbItem).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
                return dbItem;
            }
        }

        public Cheque Delete(Cheque item, string userId)
        {
            // The headers of the payments removed here are collected so their paid totals can be
            // rebuilt once the transaction has committed.
            var headers = new List<BillHeader>();
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    item.DeletedDateTime = DateTime.Now;
                    item.DeletedUserId = userId;
                    // The caller's cheque is attached as Modified, so all its columns are saved
                    // along with the delete stamp.
                    context.Entry(item).State = System.Data.Entity.EntityState.Modified;


                    var paymentCheques = context.BillPaymentCheques
                        .Where(x => x.ChequeId == item.Id && x.DeletedDateTime == null)
                        .ToList();
                    // This is deferred: the payments are read through each link's BillPayment
                    // navigation only when the second loop enumerates it, after the links have
                    // been stamped.
                    var payments = paymentCheques.Select(x => x.BillPayment);


                    foreach (var payCheque in paymentCheques)
                    {
                        payCheque.DeletedDateTime = DateTime.Now;
                        payCheque.DeletedUserId = userId;
                        context.Entry(payCheque).State = System.Data.Entity.EntityState.Modified;
                        // Each save runs inside the open transaction, so nothing is kept if a
                        // later step throws before Commit.
                        context.SaveChanges();
                    }

                    foreach (var paym in payments)
                    {
                        paym.DeletedDateTime = DateTime.Now;
                        paym.DeletedUserId = userId;
                        context.Entry(paym).State = System.Data.Entity.EntityState.Modified;
                        context.SaveChanges();
                        // A header with several payments on this cheque is added once per payment,
                        // so it is recalculated more than once, with the same result each time.
                        headers.Add(paym.BillHeader);
                    }

                    context.Entry(item).State = System.Data.Entity.EntityState.Modified;
                    context.SaveChanges();

                    context.SaveChanges();
                    transaction.Commit();
                }
            }


            foreach (var header in headers)
            {
                // Each call runs in its own context after commit, so it sums only payments that
                // are still live and leaves out those just deleted.
                new BillPaymentMgt().CalculatePaidAmount(header.Id);
            }
            return item;
        }

        private List<Cheque> BindNotMapped(List<Cheque> items)
        {
            foreach (var x in items)
            {
            }

            return items;
        }

        /// <summary>
        /// Soft-deletes the cheque's live links and the payments behind them in one transaction,
        /// and returns true once committed. Unlike Delete, it leaves the cheque row itself live.
        /// </summary>
        public Boolean ReverseChequeTransactions(int id, String userId)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    var cheque = context.Cheques.Find(id);
                    var paymentCheques = context.BillPaymentCheques
                        .Where(x => x.ChequeId == id && x.DeletedDateTime == null);
                    // ToList runs the query now, with the link query as a subquery, so the payment
                    // set is fixed before the loop below stamps the links and drops them from that
                    // filter.
                    var payments = context.BillPayments.Where(x => paymentCheques.Select(z => z.BillPaymentId).Contains(x.Id)).ToList();

                    foreach (var paymentCheque in paymentCheques)
                    {
                        paymentCheque.DeletedDateTime = DateTime.Now;
                        paymentCheque.DeletedUserId = userId;
                        context.Entry(paymentCheque).State = System.Data.Entity.EntityState.Modified;
                        context.SaveChanges();
                    }

                    foreach (var payment in payments)
                    {
                        payment.DeletedDateTime = DateTime.Now;
                        payment.DeletedUserId = userId;
                        context.Entry(payment).State = System.Data.Entity.EntityState.Modified;
                        context.SaveChanges();
                    }

                    // No cheque field is changed here; marking the cheque Modified writes its
                    // current values back unchanged.
                    context.Entry(cheque).State = System.Data.Entity.EntityState.Modified;
                    context.SaveChanges();
                    transaction.Commit();
                    return true;
                }
            }
        }
    }
}
