/*
 * Code-behind for a status window: its LicenseStatusWindowVM is set as DataContext before the XAML
 * loads, and the Done button closes the window.
 */
using Calrerel.Licensing.UI.ViewModel;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Calrerel.Licensing.UI.View
{
	public partial class LicenseStatusWindow : Window, IComponentConnector
	{
		private LicenseStatusWindowVM licenseStatusWindowVM;

		public LicenseStatusWindow(LicenseStatusWindowVM licenseStatusWindowVM)
		{
			this.licenseStatusWindowVM = licenseStatusWindowVM;
			base.DataContext = this.licenseStatusWindowVM;
			this.InitializeComponent();
		}

		private void btnDone_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
