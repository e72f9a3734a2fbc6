// Stand-in for the licence server's client (Calrerel.Licensing.Web): it always refuses. Only the members the repo calls.

namespace Calrerel.Licensing.Web
{
	/// <summary>
	/// The licence server's operations for one product: validate, activate with an ID and password, deactivate.
	/// </summary>
	public interface ILicensingService
	{
		LicenseActivationResult ActivateLicense(LicensedProduct product, int licenseId, string password);

		LicenseValidationResult ValidateLicense(LicensedProduct product);

		LicenseDeactivationResult DeactivateLicense(LicensedProduct product);
	}
}
