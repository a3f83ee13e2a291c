using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace InstallUpgradeHelper
{
	/// <summary>
	/// Gives everyone full control of a folder or file: an Allow rule for Everyone on Windows,
	/// mode 0777 where there are no Windows ACLs (Mono on Unix).
	/// </summary>
	public class AccessControl
	{
		[DllImport("libc", SetLastError = true)]
		private static extern int chmod(string path, uint mode);

		public void GrantDirectoryFullAccess(string path)
		{
			if (IsUnix())
			{
				ChmodFullAccess(path);
				return;
			}
			DirectoryInfo directory = new DirectoryInfo(path);
			DirectorySecurity security = directory.GetAccessControl();
			security.AddAccessRule(new FileSystemAccessRule(Everyone(), FileSystemRights.FullControl,
				InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
			directory.SetAccessControl(security);
		}

		public void GrantFileFullAccess(string path)
		{
			if (IsUnix())
			{
				ChmodFullAccess(path);
				return;
			}
			FileInfo file = new FileInfo(path);
			FileSecurity security = file.GetAccessControl();
			security.AddAccessRule(new FileSystemAccessRule(Everyone(), FileSystemRights.FullControl, AccessControlType.Allow));
			file.SetAccessControl(security);
		}

		private static bool IsUnix()
		{
			return Environment.OSVersion.Platform == PlatformID.Unix;
		}

		private static SecurityIdentifier Everyone()
		{
			return new SecurityIdentifier(WellKnownSidType.WorldSid, null);
		}

		private static void ChmodFullAccess(string path)
		{
			if (chmod(path, Convert.ToUInt32("777", 8)) != 0)
			{
				throw new IOException(String.Format("chmod 777 of [{0}] failed with errno {1}", path, Marshal.GetLastWin32Error()));
			}
		}
	}
}
