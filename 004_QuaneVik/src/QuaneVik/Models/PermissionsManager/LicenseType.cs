/*
 * Internal license kinds, with Trial at 0 and Licensed at 1.
 */
namespace QuaneVik.Models.PermissionsManager
{
    internal enum LicenseType
    {
        Trial = 0,
        Licensed
    }
}
