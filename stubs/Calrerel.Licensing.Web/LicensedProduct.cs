// Stand-in for the licence server's client (Calrerel.Licensing.Web): it always refuses. Only the members the repo calls.

namespace Calrerel.Licensing.Web
{
	/// <summary>
	/// Names the product a request is about.
	/// </summary>
	public class LicensedProduct
	{
		public int ProductId { get; set; }

		public string ProductName { get; set; }

		public string ProductVersion { get; set; }
	}
}
