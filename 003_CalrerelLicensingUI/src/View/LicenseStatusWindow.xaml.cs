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
	public class LicenseStatusWindow : Window, IComponentConnector
	{
		private LicenseStatusWindowVM licenseStatusWindowVM;

		internal System.Windows.Controls.GroupBox Trial;

		internal System.Windows.Controls.Label txtTrialStartDate;

		internal System.Windows.Controls.Label txtTrialEndDate;

		internal System.Windows.Controls.Label txtTrialDaysLeft;

		internal System.Windows.Controls.Label txtSubStartDate;

		internal System.Windows.Controls.Label txtSubEndDate;

		internal System.Windows.Controls.Label txtSubDaysLeft;

		internal System.Windows.Controls.Button btnDone;

		private bool _contentLoaded;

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

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "8.0.7.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Application.LoadComponent(this, new Uri("/Calrerel.Electrical.Licensing.UI;component/view/licensestatuswindow.xaml", UriKind.Relative));
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[GeneratedCode("PresentationBuildTasks", "8.0.7.0")]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
				{
					this.Trial = (System.Windows.Controls.GroupBox)target;
					return;
				}
				case 2:
				{
					this.txtTrialStartDate = (System.Windows.Controls.Label)target;
					return;
				}
				case 3:
				{
					this.txtTrialEndDate = (System.Windows.Controls.Label)target;
					return;
				}
				case 4:
				{
					this.txtTrialDaysLeft = (System.Windows.Controls.Label)target;
					return;
				}
				case 5:
				{
					this.txtSubStartDate = (System.Windows.Controls.Label)target;
					return;
				}
				case 6:
				{
					this.txtSubEndDate = (System.Windows.Controls.Label)target;
					return;
				}
				case 7:
				{
					this.txtSubDaysLeft = (System.Windows.Controls.Label)target;
					return;
				}
				case 8:
				{
					this.btnDone = (System.Windows.Controls.Button)target;
					this.btnDone.Click += new RoutedEventHandler(this.btnDone_Click);
					return;
				}
				default:
				{
					this._contentLoaded = true;
					return;
				}
			}
		}
	}
}
