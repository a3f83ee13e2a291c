/*
 * Calls the CheckLicense export of the native Xdbmgr library with a product code, an empty product
 * name and show set to 0, discarding the returned int.
 */
using System.Runtime.InteropServices;

namespace InstallUpgradeHelper
{
    class Xdbmgr
    {
        [DllImport("Xdbmgr", EntryPoint = "CheckLicense", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int CheckLicense(string pProdCode, string pProdName, int show);

        public void GetLicenseStatus(string productCode)
        {
            CheckLicense(productCode, "", 0);
        }
    }
}
