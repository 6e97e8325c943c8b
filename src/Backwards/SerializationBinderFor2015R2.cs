/*
 * Redirects type lookups during binary deserialization, so license data written under the older
 * AutomationMachine.Data.Licensing type names binds to the LicensingEntities types in
 * AMLicenseReader.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Backwards
{
	using System;
	using System.Runtime.Serialization;

	public sealed class SerializationBinderFor2015R2 : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			// Only LicenseInfo and Edition are renamed. Any other type name passes through
			// unchanged.
			if (!typeName.Contains("AMLicenseReader.LicensingEntities"))
			{
				switch (typeName)
				{
					case "AutomationMachine.Data.Licensing.LicenseInfo":
						typeName = "AutomationMachine.Licensing.AMLicenseReader.LicensingEntities.LicenseInfo";
						break;
					case "AutomationMachine.Data.Licensing.Edition":
						typeName = "AutomationMachine.Licensing.AMLicenseReader.LicensingEntities.Edition";
						break;
				}
			}
			// Any assembly name without AMLicenseReader is replaced by this fixed AMLicenseReader
			// identity before the type is resolved.
			if (!assemblyName.Contains("AMLicenseReader"))
			{
				assemblyName = "AMLicenseReader, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
			}
			return Type.GetType($"{typeName}, {assemblyName}");
		}
	}
}
