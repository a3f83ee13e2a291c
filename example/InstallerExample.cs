// Stands in for the product installer, which can't be had here: like the installer it creates
// UpgradeHelper with its parameterless constructor, calls one public method by name with string
// arguments and reads the bool that comes back.
// Usage: mono InstallerExample.exe METHOD [ARGUMENT ...]
using System;
using System.Linq;
using System.Reflection;
using InstallUpgradeHelper;

namespace InstallerExample
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			MethodInfo method = args.Length == 0 ? null : typeof(UpgradeHelper).GetMethod(args[0]);
			if (method == null || method.GetParameters().Length != args.Length - 1)
			{
				Console.Error.WriteLine("usage: InstallerExample METHOD [ARGUMENT ...] (a public method of UpgradeHelper and its arguments)");
				return 2;
			}
			object[] arguments = method.GetParameters().Select((parameter, i) => Convert.ChangeType(args[i + 1], parameter.ParameterType)).ToArray();
			object result = method.Invoke(new UpgradeHelper(), arguments);
			Console.WriteLine(result);
			return false.Equals(result) ? 1 : 0;
		}
	}
}
