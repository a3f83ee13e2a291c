/*
 * Access-right flags matching the Windows registry REGSAM mask values for opening keys; WOW6432Key
 * and WOW6464Key select the 32-bit or 64-bit registry view.
 */
namespace InstallUpgradeHelper
{

    public enum RegSAM
    {
        QueryValue = 0x00000001,
        SetValue = 0x00000002,
        CreateSubKey = 0x00000004,
        EnumerateSubKeys = 0x00000008,
        Notify = 0x00000010,
        CreateLink = 0x00000020,
        WOW6432Key = 0x0000200,
        WOW6464Key = 0x0000100,
        WOW64Res = 0x0000300,
        Read = 0x00020019,
        Write = 0x00020006,
        Execute = 0x00020019,
        AllAccess = 0x000f003f
    }
}
