/*
 * Shows the modal license activation dialog and warns about license expiry. The dialog is
 * prefilled from per-user registry values kept under a subkey named after the product. After a
 * successful activation, the window writes those values back through
 * UpdateRegistryFromLicenseIDandPassword. Expiry warnings are deduplicated through a tab-separated
 * log file in the temp folder: each warning shown appends its threshold key, and
 * HasUserBeenWarnedAboutExpiration looks for that key before any message box appears.
 */
using Calrerel.Licensing.UI.View;
using Calrerel.Licensing.UI.ViewModel;
using Calrerel.Licensing.Web;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;

namespace Calrerel.Licensing.UI
{
	public class LicensingUI
	{
		/// <summary>
		/// This service is passed to each activation window; no method of this class calls it
		/// directly.
		/// </summary>
		private ILicensingService licensingService;

		private const string GTPSOFTWARE_REGISTRY_KEY = "SOFTWARE\\VALRELIO Services";

		public LicensingUI(ILicensingService licensingService)
		{
			this.licensingService = licensingService;
		}

		/// <summary>
		/// Blocks until the dialog closes, because ShowDialog is modal. The view model is filled
		/// from the registry before the window is built, so saved values are in place when the
		/// bindings first read them.
		/// </summary>
		public void ShowLicenseActivationDialog(LicensedProduct product, Window ownerWindow = null)
		{
			LicenseActivationWindowVM licenseActivationWindowVM = new LicenseActivationWindowVM()
			{
				Product = product
			};
			LicensingUI.InitializeLicenseIDandPasswordFromRegistry(licenseActivationWindowVM);
			LicenseActivationWindow licenseActivationWindow = new LicenseActivationWindow(licenseActivationWindowVM, this.licensingService);
			// With an owner, the dialog stays above that window and is centered over it; without
			// one, it is centered on the screen.
			if (ownerWindow != null)
			{
				licenseActivationWindow.Owner = ownerWindow;
				licenseActivationWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
			else
			{
				licenseActivationWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			licenseActivationWindow.ShowDialog();
		}

		/// <summary>
		/// Does nothing when no date is given. Each warning is keyed by a threshold, so it appears
		/// at most once per key per log file: -1 when expired, 30 or 14 for the wider bands, and
		/// the exact day count from 7 down to 0.
		/// </summary>
		public void WarnAboutApproachingExpiration(DateTime? expirationDate, LicensedProduct product, string messageBoxTitle)
		{
			if (expirationDate.HasValue && expirationDate.HasValue)
			{
				// Days are counted from midnight today; if the date carries a time of day,
				// TimeSpan.Days drops that fraction.
				TimeSpan timeSpan = expirationDate.Value - DateTime.Today;
				if (timeSpan.Ticks < (long)0)
				{
					if (!this.HasUserBeenWarnedAboutExpiration(-1, product))
					{
						MessageBox.Show("Your license has expired.", messageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
						this.SetUserWarnedAboutExpirationFile(-1, product);
						return;
					}
				}
				else
				{
					// Each later check overwrites the earlier ones, so the tightest band wins: 20
					// days gives key 30, 10 gives 14, and 5 gives 5. More than 30 days leaves the
					// maximum int, which means no warning.
					int days = timeSpan.Days;
					int num = 2147483647;
					if (days <= 30)
					{
						num = 30;
					}
					if (days <= 14)
					{
						num = 14;
					}
					if (days <= 7)
					{
						num = days;
					}
					if (num < 2147483647 && !this.HasUserBeenWarnedAboutExpiration(num, product))
					{
						// The message shows the actual day count, not the key: with 12 days left,
						// key 14 is logged but the text says 12 days.
						if (num > 0)
						{
							MessageBox.Show(string.Format("Your license expires in {0} day{1} on {2}.", days, (days == 1 ? "" : "s"), expirationDate.Value.ToLongDateString()), messageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
						}
						else if (num == 0)
						{
							MessageBox.Show("Your license expires today.", messageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
						}
						this.SetUserWarnedAboutExpirationFile(num, product);
					}
				}
			}
		}

		private string GetAlertLogFilePath(LicensedProduct product)
		{
			// Each product name gets its own log file, in a subfolder of that name under the
			// user's temp folder.
			return Path.Combine(Path.GetTempPath(), product.ProductName, "LicenseExpirationAlerts.log");
		}

		/// <summary>
		/// Any read or parse failure is swallowed and reported as not warned, so the warning is
		/// shown again.
		/// </summary>
		private bool HasUserBeenWarnedAboutExpiration(int daysToExpiration, LicensedProduct product)
		{
			string alertLogFilePath = this.GetAlertLogFilePath(product);
			if ((new FileInfo(alertLogFilePath)).Exists)
			{
				try
				{
					string[] array = File.ReadAllText(alertLogFilePath).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
					int num = 0;
					while (num < (int)array.Length)
					{
						// Each line is "key<tab>timestamp"; only the first field is compared,
						// against the key's decimal string.
						string[] strArrays = array[num].Split(new char[] { '\u0009' }, StringSplitOptions.RemoveEmptyEntries);
						if ((int)strArrays.Length <= 0 || !(strArrays[0] == daysToExpiration.ToString()))
						{
							num++;
						}
						else
						{
							return true;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return false;
		}

		private void SetUserWarnedAboutExpirationFile(int daysToExpiration, LicensedProduct product)
		{
			string alertLogFilePath = this.GetAlertLogFilePath(product);
			FileInfo fileInfo = new FileInfo(alertLogFilePath);
			// Creating the folder sits outside the try, so a failure there reaches the caller,
			// while a failed append is ignored.
			if (!fileInfo.Directory.Exists)
			{
				fileInfo.Directory.Create();
			}
			try
			{
				File.AppendAllText(alertLogFilePath, string.Format("{0}\u0009{1}{2}", daysToExpiration, DateTime.Now, Environment.NewLine));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Loads saved values only when both the parent key and the product subkey exist. The
		/// password is taken only when LicenseID parses as an int, and any registry error is
		/// ignored.
		/// </summary>
		private static void InitializeLicenseIDandPasswordFromRegistry(LicenseActivationWindowVM vm)
		{
			try
			{
				if (vm != null && vm.Product != null && !string.IsNullOrEmpty(vm.Product.ProductName) && Registry.CurrentUser.OpenSubKey("SOFTWARE\\VALRELIO Services") != null)
				{
					string str = string.Concat("SOFTWARE\\VALRELIO Services\\", vm.Product.ProductName);
					RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(str);
					if (registryKey != null)
					{
						string str1 = registryKey.GetValue("LicenseID", "").ToString();
						int num = 0;
						if (int.TryParse(str1, out num))
						{
							vm.LicenseId = num;
							vm.Password = registryKey.GetValue("Password", "").ToString();
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Creates the parent and product keys when they are missing, and opens the product key
		/// writable so both values can be set. The ID is stored as a string, which the loader
		/// parses back. All errors are ignored.
		/// </summary>
		internal static void UpdateRegistryFromLicenseIDandPassword(LicenseActivationWindowVM vm)
		{
			try
			{
				if (vm != null && vm.Product != null && !string.IsNullOrEmpty(vm.Product.ProductName))
				{
					RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\VALRELIO Services");
					if (registryKey == null)
					{
						registryKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\VALRELIO Services");
					}
					if (registryKey != null)
					{
						string str = string.Concat("SOFTWARE\\VALRELIO Services\\", vm.Product.ProductName);
						RegistryKey registryKey1 = Registry.CurrentUser.OpenSubKey(str, true);
						if (registryKey1 == null)
						{
							registryKey1 = Registry.CurrentUser.CreateSubKey(str);
						}
						if (registryKey1 != null)
						{
							registryKey1.SetValue("LicenseID", vm.LicenseId.ToString());
							registryKey1.SetValue("Password", vm.Password);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
