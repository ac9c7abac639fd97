/*
 * Internal feature states where 0, the default, means NotAvailableInEdition.
 */
namespace QuaneVik.Models.PermissionsManager
{
    internal enum FeatureAvailability
    {
        NotAvailableInEdition = 0,
        Available,
        RestrictedByAdmin,
    }
}
