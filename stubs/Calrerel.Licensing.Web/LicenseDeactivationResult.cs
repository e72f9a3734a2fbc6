// Stand-in for the licence server's client (Calrerel.Licensing.Web): it always refuses. Only the members the repo calls.

namespace Calrerel.Licensing.Web
{
	public enum DeactivationStatus
	{
		Success,
		Failed
	}

	/// <summary>
	/// The answer to a deactivation request; ErrorMessage tells why it did not succeed.
	/// </summary>
	public class LicenseDeactivationResult
	{
		public DeactivationStatus DeactivationStatus { get; private set; }

		public string ErrorMessage { get; private set; }

		public LicenseDeactivationResult(DeactivationStatus deactivationStatus, string errorMessage)
		{
			this.DeactivationStatus = deactivationStatus;
			this.ErrorMessage = errorMessage;
		}
	}
}
