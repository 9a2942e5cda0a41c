// Stand-in for Hanwei.Common, the detector maker's own library, which no package registry here serves:
// only the extension BX171 calls.
namespace Hanwei.Common.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
