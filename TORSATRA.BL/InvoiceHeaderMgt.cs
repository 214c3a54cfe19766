/*
 * Manages invoice headers and, through them, their lines and stock lots. Finalizing a header in
 * Update creates one Lot per live invoice line, converting cases to pieces with the item's
 * UnitsPerCase. The header save and the lot inserts run in one database transaction. Delete
 * soft-deletes a header together with its live lines, also in a single transaction. Reads return
 * headers without any related data loaded.
 */
using TORSATRA.Entity.TORSATRATenant;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL
{
    public class InvoiceHeaderMgt
    {

        public List<InvoiceHeader> GetAll()
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // Soft-deleted headers, those with DeletedDateTime set, are left out.
                return c.InvoiceHeaders.Where(x => x.DeletedDateTime == null).ToList();
            }
        }
        public InvoiceHeader GetById(int id)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // Returns null for an unknown id, and returns deleted headers too.
                var InvoiceHeader = c.InvoiceHeaders.FirstOrDefault(x => x.Id == id);
                return InvoiceHeader;
            }
        }

        

        public InvoiceHeader Add(InvoiceHeader InvoiceHeader)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // New headers always start unfinalized; the flag is set only through Update.
                InvoiceHeader.Finalized = false;
                InvoiceHeader.CreatedDateTime = DateTime.Now;
                c.InvoiceHeaders.Add(InvoiceHeader);
                c.SaveChanges();
                return InvoiceHeader;
            }
        }

        public InvoiceHeader Update(InvoiceHeader InvoiceHeader,string userId)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                using (var trans = c.Database.BeginTransaction())
                {
                    var header = c.InvoiceHeaders.Find(InvoiceHeader.Id);
                    // Read before any change so that the lot step below can tell a first
                    // finalization from a repeated one.
                    bool alreadyFinalized = header.Finalized;
                    header.InvoiceNo = InvoiceHeader.InvoiceNo;
                    header.Date = InvoiceHeader.Date;
                    // A false flag from the caller is ignored, so a finalized header stays
                    // finalized; only true sets the flag, the time and the user.
                    if (InvoiceHeader.Finalized == true)
                    {
                        header.Finalized = InvoiceHeader.Finalized;
                        header.FinalizedDateTime = DateTime.Now;
                        header.FinalizedUserId = userId;
                    }
                    
                    c.Entry(header).State = System.Data.Entity.EntityState.Modified;
                    // The header is saved inside the transaction; if anything later throws,
                    // disposing the uncommitted transaction rolls this save back too.
                    c.SaveChanges();

                    // The lots of the live lines are added once, when the invoice is first
                    // finalized.
                    if (InvoiceHeader.Finalized == true && !alreadyFinalized)
                    {
                        foreach (var item in c.InvoiceLines.Where(x => x.InvoiceHeaderId == InvoiceHeader.Id && x.DeletedDateTime == null))
                        {

                            // Each lot holds the line's totals in pieces: with UnitsPerCase 12,
                            // Case 3 and Piece 5, Quantity is 12*3+5 = 41, and FreeQuantity uses
                            // FreeCase and FreePiese the same way. item.Item is not included in
                            // the query, so it is loaded from the open context.
                            c.Lots.Add(new Lot()
                            {
                                InvoiceLineId = item.Id,
                                ItemId = item.ItemId,
                                Case = item.Case,
                                Piece = item.Piece,
                                
                                Quantity = (item.Item.UnitsPerCase * item.Case) + item.Piece,
                                FreeCase = item.FreeCase,
                                FreePiece = item.FreePiese,
                                FreeQuantity = (item.Item.UnitsPerCase * item.FreeCase) + item.FreePiese,
                                CreatedDateTime = DateTime.Now,
                                CreatedUserId = userId,
                            });
                        }
                        c.SaveChanges();
                    }
                    trans.Commit();

                    // The caller's object is returned, not the tracked header, so the
                    // FinalizedDateTime and FinalizedUserId set above are not on it.
                    return InvoiceHeader;
                }
            }
        }

        /// <summary>
        /// Soft-deletes the header and its invoice lines, all in one transaction.
        /// </summary>
        public InvoiceHeader Delete(int id, string userId)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                using (var trans = c.Database.BeginTransaction())
                {
                    var item = c.InvoiceHeaders.Find(id);
                    item.DeletedUserId = userId;
                    item.DeletedDateTime = DateTime.Now;
                    c.Entry(item).State = System.Data.Entity.EntityState.Modified;
                    c.SaveChanges();

                    // Each live line is saved separately, but nothing becomes permanent until the
                    // single Commit after the loop.
                    foreach (var line in c.InvoiceLines.Where(x => x.InvoiceHeaderId == item.Id && x.DeletedDateTime == null))
                    {
                        line.DeletedDateTime = DateTime.Now;
                        line.DeletedUserId = userId;
                        c.Entry(line).State = System.Data.Entity.EntityState.Modified;
                        c.SaveChanges();
                    }
                    trans.Commit();
                    return item;
                }
            }
        }
    }
}
