/*
 * Thrown by LicenseManager.CheckLicenseGracePeriod for a license flagged as grace period. Its
 * message states the remaining days.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Exceptions
{
	public class GracePeriodException : AmLicenseException
	{
		private const string GracePeriodExceptionMessage =
			@"AM is running in grace period ({0} days remaining). Please contact an account manager to acquire a license.";

		public GracePeriodException(int daysLeft) : base(string.Format(GracePeriodExceptionMessage, daysLeft)) { }
	}
}
