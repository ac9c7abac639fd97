/*
 * Names the five Windows registry root hives, numbered 0 to 4 in declaration order.
 */
namespace CSharpUtils.RegistryUtils
{
    public enum HKEY_MODES
    {
        HKEY_CLASSES_ROOT,
        HKEY_CURRENT_USER,
        HKEY_LOCAL_MACHINE,
        HKEY_USERS,
        HKEY_CURRENT_CONFIG
    }
}
