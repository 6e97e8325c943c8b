// Stand-in for the Windows registry, which this machine does not have: each key is a folder
// under the folder that the environment variable REGISTRY_ROOT names (the key name as a path),
// each value a file in that folder holding its text.
namespace AutomationMachine.Data
{
	using System;
	using System.IO;

	public static class Registry
	{
		private const string AutomationMachineKey = @"HKEY_LOCAL_MACHINE\Software\Automation Machine";
		private const string CentralPathValue = "CentralPath";

		public static string GetCentralPath()
		{
			return File.ReadAllText(Path.Combine(GetKeyDirectory(AutomationMachineKey), CentralPathValue)).Trim();
		}

		public static DateTime GetLastWriteTime(string keyName)
		{
			return Directory.GetLastWriteTime(GetKeyDirectory(keyName));
		}

		private static string GetKeyDirectory(string keyName)
		{
			return Path.Combine(Environment.GetEnvironmentVariable("REGISTRY_ROOT"), keyName.Replace('\\', Path.DirectorySeparatorChar));
		}
	}
}
