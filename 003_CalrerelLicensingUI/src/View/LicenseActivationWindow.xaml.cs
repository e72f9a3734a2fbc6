/*
 * Code-behind for the activation dialog. The Activate button sends the view model's product,
 * license ID and password to the licensing service, and the outcome is reported in message boxes
 * titled with the model's window title. Only a successful result saves the values to the registry
 * and closes the window; any other result leaves the window open for another try.
 */
using Calrerel.Licensing.UI;
using Calrerel.Licensing.UI.ViewModel;
using Calrerel.Licensing.Web;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Calrerel.Licensing.UI.View
{
	public partial class LicenseActivationWindow : Window, IComponentConnector
	{
		private LicenseActivationWindowVM model;

		private ILicensingService licensingService;

		public LicenseActivationWindow(LicenseActivationWindowVM model, ILicensingService licensingService)
		{
			this.licensingService = licensingService;
			this.model = model;
			// DataContext is set before InitializeComponent, so the XAML bindings find the view
			// model as soon as they are created.
			base.DataContext = model;
			this.InitializeComponent();
		}

		private void ActivateButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				LicenseActivationResult licenseActivationResult = this.licensingService.ActivateLicense(this.model.Product, this.model.LicenseId, this.model.Password);
				ActivationStatus activationStatus = licenseActivationResult.ActivationStatus;
				switch (activationStatus)
				{
					case ActivationStatus.Successful:
					{
						// This is the only place the values are saved, so an ID and password that
						// fail to activate are never written to the registry.
						LicensingUI.UpdateRegistryFromLicenseIDandPassword(this.model);
						this.ShowMessageBox("License activation was successful.");
						this.Close();
						break;
					}
					case ActivationStatus.NotActivated:
					{
						string errorMessage = licenseActivationResult.ErrorMessage;
						// A service message containing this code text is replaced by the fixed
						// guidance text below; any other message is shown as returned.
						if (errorMessage.Contains("5013"))
						{
							errorMessage = "There are no available activations left on the license server under your requested license ID. Please purchase another license, deactivate from a licensed machine, or remotely deactivate the license through the WireWorks License Portal. Instructions can be found at the address below: \n\rhttps://docs.example/wiki/License+Portal+Guide";
						}
						this.ShowMessageBox(string.Concat("License activation failed remotely.\n\r", errorMessage));
						break;
					}
					case ActivationStatus.Failed:
					{
						this.ShowMessageBox(string.Concat("License activation failed.\n\r", licenseActivationResult.ErrorMessage));
						break;
					}
					case ActivationStatus.Error:
					{
						break;
					}
				}
			}
			catch (Exception exception)
			{
				// Any exception thrown during the call or while handling its result is shown here
				// instead of escaping the click handler.
				this.ShowMessageBox(string.Concat("Error: ", exception.Message));
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// The title comes from WindowTitle, which reads Product.ProductName, so the model must
		/// have a product.
		/// </summary>
		private void ShowMessageBox(string message)
		{
			MessageBox.Show(message, this.model.WindowTitle);
		}
	}
}
