namespace AutomationMachine.Data
{
	using System.Collections.Generic;
	using System.IO;

	public static class DirectoryUtilities
	{
		/// <summary>
		/// Gets the element (instance) directories of a share: its subdirectories.
		/// </summary>
		public static IEnumerable<string> GetElementDirectories(string path)
		{
			return Directory.GetDirectories(path);
		}
	}
}
