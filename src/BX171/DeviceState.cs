/*
 * Device states, numbered 0 to 5 in their declared order.
 */
namespace BX171
{
    public enum DeviceState
    {
        无警报,
        高报,
        低报,
        Twa,
        Stel,
        Ol
    }
}
