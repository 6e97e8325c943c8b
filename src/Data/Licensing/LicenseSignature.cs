namespace AutomationMachine.Data.Licensing
{
	using System.IO;

	/// <summary>
	/// The parts of a legacy license file, one to a line: the unsigned string, its signature and,
	/// on trial licenses only, the word Trial.
	/// </summary>
	public class LicenseSignature
	{
		public string UnsignedString { get; private set; }

		public string SignedString { get; private set; }

		public string TrialString { get; private set; }

		public static LicenseSignature FromFile(string path)
		{
			string[] lines = File.ReadAllLines(path);
			return new LicenseSignature
			{
				UnsignedString = lines.Length > 0 ? lines[0] : null,
				SignedString = lines.Length > 1 ? lines[1] : null,
				TrialString = lines.Length > 2 ? lines[2] : null,
			};
		}
	}
}
