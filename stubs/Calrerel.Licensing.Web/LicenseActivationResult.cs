// Stand-in for the licence server's client (Calrerel.Licensing.Web): it always refuses. Only the members the repo calls.

namespace Calrerel.Licensing.Web
{
	public enum ActivationStatus
	{
		Successful,
		NotActivated,
		Failed,
		Error
	}

	/// <summary>
	/// The answer to an activation request; ErrorMessage tells why it was not successful.
	/// </summary>
	public class LicenseActivationResult
	{
		public ActivationStatus ActivationStatus { get; private set; }

		public string ErrorMessage { get; private set; }

		public LicenseActivationResult(ActivationStatus activationStatus, string errorMessage)
		{
			this.ActivationStatus = activationStatus;
			this.ErrorMessage = errorMessage;
		}
	}
}
