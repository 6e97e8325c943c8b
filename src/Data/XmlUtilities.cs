namespace AutomationMachine.Data
{
	using System.IO;
	using System.Xml.Linq;

	public static class XmlUtilities
	{
		/// <summary>
		/// Loads the document at the path, or creates a new one with the given root element.
		/// </summary>
		public static XDocument GetNewOrExistingDocument(string path, string rootName)
		{
			return File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement(rootName));
		}
	}
}
