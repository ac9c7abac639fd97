/*
 * Product editions numbered from Trial at 0 up to Enterprise at 4.
 */
namespace QuaneVik.Models.PermissionsManager
{
    public enum EditionType
    {
        Trial = 0,
        Free,
        Standard,
        Professional,
        Enterprise
    }
}
