/*
 * Stores cheque records in the tenant database and takes bank and branch details from the master
 * database. Add and Update first look up the bank and the branch, which must belong to that bank.
 * They copy the codes and names of both onto the cheque, so each cheque keeps its own copy of
 * those values. Both also rebuild the amount in words through HumanizeAmount. Delete marks rows
 * rather than removing them, and only GetAll hides the marked rows.
 */
using TORSATRA.Entity.TORSATRAMaster;
using TORSATRA.Entity.TORSATRATenant;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL {
    public class ChequeBookMgt {

        public List<ChequeBook> GetAll() {
            using (var context = new TORSATRATenantEntities()) {
                // Soft-deleted cheques, those with a deletion time, are left out here, but GetById
                // still returns them.
                var list = context.ChequeBooks.Where( x => x.DeletedDateTime == null );
                return BindNotMapped( list.ToList() );
            }
        }

        public ChequeBook GetById(int id) {
            using (var context = new TORSATRATenantEntities()) {
                var item = context.ChequeBooks.FirstOrDefault( x => x.Id == id );
                // When no row matches, the list holds a single null, so the method returns null.
                return BindNotMapped( new List<ChequeBook>() { item } ).First();
            }
        }

        public ChequeBook Add(ChequeBook item) {
            Bank bank;
            BankBranch bankBranch;
            using (var context = new TORSATRAMasterEntities()) {
                // First throws if the bank id is unknown or the branch does not belong to that
                // bank, so nothing is saved for a mismatched pair.
                bank = context.Banks.First( x => x.Id == item.BankId );
                bankBranch = context.BankBranches.First( x => x.Id == item.BranchId && x.BankId == item.BankId );
            }
            using (var context = new TORSATRATenantEntities()) {
                item.CreatedDateTime = DateTime.Now;
                item.BankCode = bank.BankCode;
                item.BankName = bank.Name;
                item.BranchCode = bankBranch.BranchCode;
                item.BranchName = bankBranch.Name;
                item.AmountInWords = HumanizeAmount( item.Amount );
                context.ChequeBooks.Add( item );
                context.SaveChanges();
                return item;
            }
        }
        public ChequeBook Update(ChequeBook item)
        {
            Bank bank;
            BankBranch bankBranch;
            using (var context = new TORSATRAMasterEntities()) {
                bank = context.Banks.First( x => x.Id == item.BankId );
                bankBranch = context.BankBranches.First( x => x.Id == item.BranchId && x.BankId == item.BankId );
            }
            using (var context = new TORSATRATenantEntities()) {
                
                // Only the fields copied below change; an unknown Id leaves data null, and the
                // first assignment throws.
                ChequeBook data = context.ChequeBooks.Find( item.Id );
                data.Amount = item.Amount;
                data.AmountInWords = HumanizeAmount( data.Amount );
                data.BankId = item.BankId;
                data.BankCode = bank.BankCode;
                data.BankName = bank.Name;
                data.BranchId = item.BranchId;
                data.BranchCode = bankBranch.BranchCode;
                data.BranchName = bankBranch.Name;
                data.Date = item.Date;
                data.PayeeName = item.PayeeName;
                data.PayeeOnly = item.PayeeOnly;
                context.Entry( data ).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
                return data;
            }


        }
        public ChequeBook Delete(ChequeBook item, string userId) {
            using (var context = new TORSATRATenantEntities()) {
                item.DeletedDateTime = DateTime.Now;
                item.DeletedUserId = userId;
                // The passed object is attached as Modified, so all of its properties are written
                // back, not only the deletion fields.
                context.Entry( item ).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
            }
            return item;
        }

        private List<ChequeBook> BindNotMapped(List<ChequeBook> items) {
            foreach (var item in items) {
            }
            return items;
        }

        public string HumanizeAmount(decimal amount) {
            // Rounds half away from zero to two places, then parses the N2 text back so the value
            // keeps two decimals: 1234.5 becomes 1234.50.
            amount = Convert.ToDecimal( Math.Round( amount, 2, MidpointRounding.AwayFromZero ).ToString( "N2" ) );
            long rupees = Convert.ToInt64( Math.Truncate( amount ) );
            string results = rupees.ToWords().Replace( '-', ' ' ).Transform( To.TitleCase );
            results += " Rupees ";
            // A whole amount such as 100.00 skips this block and ends with "Rupees Only".
            if (amount > rupees) {
                results += "And ";
                // Cents are the digits after the point, so 1234.50 gives 50 and 0.05 gives 5.
                long cents = Convert.ToInt64( amount.ToString().Split( '.' )[1] );
                results += cents.ToWords().Replace( '-', ' ' ).Transform( To.TitleCase );
                results += " Cents ";
            }
            results += "Only";
            return results;
        }
    }
}
