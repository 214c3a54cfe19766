/*
 * Bill status codes start at 1, so the default value 0 names none.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TORSATRA.Entity.Enum
{
    public enum BillStatusEnum : int
    {
        Billed = 1,
        Delivered = 2,
        Paid = 3,
        Credit = 4
    }
}
