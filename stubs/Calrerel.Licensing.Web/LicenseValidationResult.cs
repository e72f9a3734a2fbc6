// Stand-in for the licence server's client (Calrerel.Licensing.Web): it always refuses. Only the members the repo calls.
using System;

namespace Calrerel.Licensing.Web
{
	public enum LicenseStatus
	{
		Valid,
		UnknownLicenseError,
		LicenseInactive
	}

	/// <summary>
	/// The answer to a validation request; ExpirationDate is null when the licence has no expiry.
	/// </summary>
	public class LicenseValidationResult
	{
		public LicenseStatus LicenseStatus { get; private set; }

		public DateTime? ExpirationDate { get; private set; }

		public LicenseValidationResult(LicenseStatus licenseStatus, DateTime? expirationDate)
		{
			this.LicenseStatus = licenseStatus;
			this.ExpirationDate = expirationDate;
		}
	}
}
