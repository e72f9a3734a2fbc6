// Stand-in for the licence server's client (Calrerel.Licensing.Web): it always refuses. No network, no stored state;
// no key, setting or date makes it answer valid or successful.

namespace Calrerel.Licensing.Web
{
	/// <summary>
	/// Refuses every request: validation is not valid, activation and deactivation fail with a message.
	/// </summary>
	public class OnlineLicensingService : ILicensingService
	{
		private const string REFUSAL = "This licensing client is a stand-in for the licence server and refuses every request.";

		public OnlineLicensingService()
		{
		}

		public LicenseActivationResult ActivateLicense(LicensedProduct product, int licenseId, string password)
		{
			return new LicenseActivationResult(ActivationStatus.Failed, string.Format("License ID {0} was not activated. {1}", licenseId, REFUSAL));
		}

		public LicenseValidationResult ValidateLicense(LicensedProduct product)
		{
			return new LicenseValidationResult(LicenseStatus.UnknownLicenseError, null);
		}

		public LicenseDeactivationResult DeactivateLicense(LicensedProduct product)
		{
			return new LicenseDeactivationResult(DeactivationStatus.Failed, string.Concat("The license was not deactivated. ", REFUSAL));
		}
	}
}
