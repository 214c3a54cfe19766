/*
 * Payment type codes run from 1 to 3, so zero, the enum default, names none.
 */
namespace TORSATRA.Entity.Enum
{
    public enum PaymentTypeEnum : int
    {
        Cash = 1,
        Credit = 2,
        Cheque = 3
    }
}
