// REGISTRY_ROOT is process-wide, so tests that set it run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AutomationMachine.Licensing.AMLicenseReader.Tests
{
	using System;
	using System.IO;

	/// <summary>
	/// A new share folder with the stand-in registry's CentralPath value pointing at it.
	/// </summary>
	internal sealed class Share : IDisposable
	{
		public Share()
		{
			this.Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			this.Folder = Directory.CreateDirectory(Path.Combine(this.Root, "share")).FullName;
			this.KeyFolder = Directory.CreateDirectory(Path.Combine(this.Root, "registry", "HKEY_LOCAL_MACHINE", "Software", "Automation Machine")).FullName;
			File.WriteAllText(Path.Combine(this.KeyFolder, "CentralPath"), this.Folder);
			Environment.SetEnvironmentVariable("REGISTRY_ROOT", Path.Combine(this.Root, "registry"));
		}

		public string Root { get; }
		public string Folder { get; }
		public string KeyFolder { get; }

		/// <summary>Writes a file into the share; under Mono a folder's creation time follows its write time, so age it afterwards.</summary>
		public string Write(string name, string text)
		{
			string path = Path.Combine(this.Folder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		public void Age(int days)
		{
			Directory.SetLastWriteTime(this.Folder, DateTime.Now.AddDays(-days));
		}

		public void Dispose()
		{
			Directory.Delete(this.Root, true);
		}
	}
}
