/*
 * Drives LicensingUI's private members through reflection: the dialog's first step, which reads
 * the remembered licence id and password from the current user's registry, the step that stores
 * them, and the per-level flags recording that an expiry warning was already shown. A failed
 * online activation is checked to leave nothing stored. Each test class instance builds a product
 * with a GUID in its name, and xUnit creates a new instance for every test, so each test gets its
 * own registry key and warning folder. Dispose removes both, and removes the parent key only when
 * the test created it.
 */
using System;
using System.IO;
using System.Reflection;
using Calrerel.Licensing.UI;
using Calrerel.Licensing.UI.ViewModel;
using Calrerel.Licensing.Web;
using Microsoft.Win32;
using Xunit;

namespace Calrerel.Licensing.UI.Tests
{
	/// <summary>
	/// Activation and expiry warnings through LicensingUI's non-WPF members, which the
	/// activation window and WarnAboutApproachingExpiration call. Each test uses its own product name, so its
	/// registry key and alert log are its own; both are removed afterwards.
	/// </summary>
	public class LicensingUITests : IDisposable
	{
		/// <summary>
		/// The parent key that every product's subkey is created under.
		/// </summary>
		private const string ParentKey = "SOFTWARE\\VALRELIO Services";

		private readonly LicensedProduct product = new LicensedProduct { ProductId = 1, ProductName = "CalrerelLicensingUITests-" + Guid.NewGuid().ToString("N") };

		/// <summary>
		/// Read once when the instance is built, before any test writes, so Dispose only deletes a
		/// parent key this test created.
		/// </summary>
		private readonly bool parentExisted = Registry.CurrentUser.OpenSubKey(ParentKey) != null;

		private string ProductKey => ParentKey + "\\" + this.product.ProductName;

		public void Dispose()
		{
			// Passing false means no exception when the test never created the product key.
			Registry.CurrentUser.DeleteSubKeyTree(this.ProductKey, false);
			if (!this.parentExisted)
			{
				Registry.CurrentUser.DeleteSubKeyTree(ParentKey, false);
			}
			// Expiry warning records are written to a folder named after the product under the
			// temporary folder.
			string alertFolder = Path.Combine(Path.GetTempPath(), this.product.ProductName);
			if (Directory.Exists(alertFolder))
			{
				Directory.Delete(alertFolder, true);
			}
		}

		private static object Call(object target, string method, params object[] args)
		{
			// The flags cover private static and instance methods; a null target calls a static
			// one. An exception inside arrives wrapped in a TargetInvocationException.
			return typeof(LicensingUI).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target, args);
		}

		/// <summary>ShowLicenseActivationDialog's first step: prefill the VM from the registry.</summary>
		private LicenseActivationWindowVM OpenDialogVM()
		{
			var vm = new LicenseActivationWindowVM { Product = this.product };
			Call(null, "InitializeLicenseIDandPasswordFromRegistry", vm);
			return vm;
		}

		[Fact]
		public void Activation_IsRefusedWithAMessage_AndNothingIsStored()
		{
			LicenseActivationWindowVM vm = this.OpenDialogVM();
			vm.LicenseId = 1234;
			vm.Password = "secret";

			// What ActivateButton_Click sends; only ActivationStatus.Successful writes the registry.
			LicenseActivationResult result = new OnlineLicensingService().ActivateLicense(vm.Product, vm.LicenseId, vm.Password);

			Assert.Equal(ActivationStatus.Failed, result.ActivationStatus);
			Assert.Contains("1234", result.ErrorMessage);
			// No registry key is created for the product after the refusal, and reopening the
			// dialog finds the defaults: id 0 and no password.
			Assert.Null(Registry.CurrentUser.OpenSubKey(this.ProductKey));
			LicenseActivationWindowVM reopened = this.OpenDialogVM();
			Assert.Equal(0, reopened.LicenseId);
			Assert.Null(reopened.Password);
		}

		[Fact]
		public void RememberedIdAndPassword_AreReadBackFromTheRegistry()
		{
			// The stored id 4711 and its password are expected to come back unchanged when the
			// dialog is opened again.
			Call(null, "UpdateRegistryFromLicenseIDandPassword", new LicenseActivationWindowVM { Product = this.product, LicenseId = 4711, Password = "pw" });

			LicenseActivationWindowVM vm = this.OpenDialogVM();

			Assert.Equal(4711, vm.LicenseId);
			Assert.Equal("pw", vm.Password);
		}

		[Fact]
		public void StoredIdThatIsNoNumber_LoadsNeitherIdNorPassword()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(this.ProductKey))
			{
				// An id that does not parse as a number makes the dialog load neither value,
				// though a password is stored.
				key.SetValue("LicenseID", "12a");
				key.SetValue("Password", "pw");
			}

			LicenseActivationWindowVM vm = this.OpenDialogVM();

			Assert.Equal(0, vm.LicenseId);
			Assert.Null(vm.Password);
		}

		[Fact]
		public void ExpiryWarnings_EachLevelIsRecordedOnce()
		{
			var ui = new LicensingUI(new OnlineLicensingService());
			// Each level starts unwarned and counts as warned only after its own record, so
			// recording 30 does not mark 14 or 7.
			foreach (int level in new[] { 30, 14, 7 })
			{
				Assert.False((bool)Call(ui, "HasUserBeenWarnedAboutExpiration", level, this.product));
				Call(ui, "SetUserWarnedAboutExpirationFile", level, this.product);
				Assert.True((bool)Call(ui, "HasUserBeenWarnedAboutExpiration", level, this.product));
			}
		}

		[Fact]
		public void ExpiryWarningKeys_MatchWholeKeysOnly()
		{
			var ui = new LicensingUI(new OnlineLicensingService());
			Call(ui, "SetUserWarnedAboutExpirationFile", 14, this.product);
			Call(ui, "SetUserWarnedAboutExpirationFile", -1, this.product);

			// With 14 and -1 recorded, levels 1 and 4 must not match, although their text appears
			// inside those keys.
			Assert.False((bool)Call(ui, "HasUserBeenWarnedAboutExpiration", 1, this.product));
			Assert.False((bool)Call(ui, "HasUserBeenWarnedAboutExpiration", 4, this.product));
			Assert.True((bool)Call(ui, "HasUserBeenWarnedAboutExpiration", -1, this.product));
		}
	}
}
