/*
 * Cheque states are numbered 1 to 4, and a zero value matches no member.
 */
namespace TORSATRA.Entity.Enum
{
    public enum ChequeStatusEnum : int
    {
        InHand = 1,
        Banked = 2,
        Cleared = 3,
        Bounced = 4,
    }
}
