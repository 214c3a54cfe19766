/*
 * Reads and writes lots, opening a new tenant context for each call. A lot counts as removed when
 * DeletedDateTime is set, and its row stays in the table. The list methods hide removed lots, but
 * GetById does not. Update replaces a lot by marking the old row deleted and inserting a new one,
 * so the lot's Id changes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using TORSATRA.Entity.TORSATRATenant;

namespace TORSATRA.BL
{
    public class LotMgt
    {
        public List<Lot> GetAll()
        {
            using (var db = new TORSATRATenantEntities())
            {
                // Only lots with no DeletedDateTime are live; soft-deleted rows remain stored.
                var lots = db.Lots.Where(x => x.DeletedDateTime == null);
                return BindNotMapped(lots.ToList());
            }
        }

        public List<Lot> GetAllByItemId(int itemId)
        {
            using (var db = new TORSATRATenantEntities())
            {
                var lots = db.Lots.Where(x => x.ItemId == itemId && x.DeletedDateTime == null);
                return BindNotMapped(lots.ToList());
            }
        }

        public Lot GetById(int id)
        {
            using (var db = new TORSATRATenantEntities())
            {
                // There is no deleted filter here, so a soft-deleted lot can still be fetched;
                // when no row matches, lot is null and the call returns null.
                var lot = db.Lots.FirstOrDefault(x => x.Id == id);
                return BindNotMapped(new List<Lot> { lot }).First();
            }
        }

        public Lot Add(Lot lot,string userId)
        {
            using (var db = new TORSATRATenantEntities())
            {
                // Quantity and FreeQuantity are stored as passed in; only Update derives them from
                // cases and pieces.
                lot.CreatedDateTime = DateTime.Now;
                lot.CreatedUserId = userId;
                db.Lots.Add(lot);
                // SaveChanges fills in the database-generated Id on the same lot object that is
                // returned.
                db.SaveChanges();
                return lot;
            }
        }

        public Lot Update(Lot lot,string userId)
        {
            using (var db = new TORSATRATenantEntities())
            {
                using (var contextTransaction = db.Database.BeginTransaction())
                {
                    // First throws if the item or the lot is missing, before anything is changed.
                    var item = db.Items.First(x => x.Id == lot.ItemId);

                    var oldLot = db.Lots.First(x => x.Id == lot.Id);
                    // The new row copies ItemId and InvoiceLineId from the stored lot, not from
                    // the argument. Quantity counts cases as pieces: with UnitsPerCase 12, Case 3
                    // and Piece 5 it is 12*3+5 = 41.
                    var newLot = new Lot
                    {
                        ItemId = oldLot.ItemId,
                        InvoiceLineId = oldLot.InvoiceLineId,
                        Case = lot.Case,
                        Piece = lot.Piece,
                        Quantity = item.UnitsPerCase*lot.Case + lot.Piece,
                        FreeCase = lot.FreeCase,
                        FreePiece = lot.FreePiece,
                        FreeQuantity = item.UnitsPerCase * lot.FreeCase + lot.FreePiece,
                        CreatedDateTime = DateTime.Now,
                        CreatedUserId = userId,
                        DeletedUserId = null,
                        DeletedDateTime = null

                    };
                    // The old row is kept as history, stamped deleted rather than removed.
                    oldLot.DeletedDateTime = DateTime.Now;
                    oldLot.DeletedUserId = userId;
                    db.Entry(oldLot).State = EntityState.Modified;


                    db.Lots.Add(newLot);
                    // The soft delete and the insert are saved together inside the transaction; if
                    // anything throws before Commit, disposing the transaction rolls it back.
                    db.SaveChanges();
                    contextTransaction.Commit();
                    // Callers get a lot with a new Id and must use it in place of the old one.
                    return newLot;

                }
            }
        }

        public Lot Delete(Lot lot,string userId)
        {
            using (var db = new TORSATRATenantEntities())
            {
                lot.DeletedDateTime = DateTime.Now;
                lot.DeletedUserId = userId;
                // Marking the whole entity Modified writes every column from the passed object, so
                // stale fields in it overwrite stored values.
                db.Entry(lot).State = EntityState.Modified;
                db.SaveChanges();
                return lot;
            }
        }


        /// <summary>
        /// Returns the same list unchanged.
        /// </summary>
        private List<Lot> BindNotMapped(List<Lot> lots)
        {
            foreach (var x in lots)
            { }
            return lots;
        }

    }
}
