/*
 * Binding source for the activation dialog. LicenseId and Password raise change notifications, so
 * values typed by the user or loaded from the registry reach the view. The title and instruction
 * text are rebuilt from the product name on every read.
 */
using Calrerel.Licensing.Web;
using System.ComponentModel;

namespace Calrerel.Licensing.UI.ViewModel
{
	public class LicenseActivationWindowVM : INotifyPropertyChanged
	{
		private int _licenseId;

		private string _password;

		/// <summary>
		/// Reads Product.ProductName, so this throws when Product is null.
		/// </summary>
		public string ActivationInformation
		{
			get
			{
				return string.Format("Please use the License ID and Password given to you to activate {0}. An Internet connection is required. If you encounter an error, please double-check that the License ID and Password are correct, and temporarily disable any personal firewalls you may have installed.", this.Product.ProductName);
			}
		}

		public int LicenseId
		{
			get
			{
				return this._licenseId;
			}
			set
			{
				// Notifies only when the value actually changes, so assigning an equal value
				// raises no event.
				if (this._licenseId != value)
				{
					this._licenseId = value;
					this.NotifyPropertyChanged("LicenseId");
				}
			}
		}

		/// <summary>
		/// Raises no change notification, so it has to be set before the window binds, as the
		/// object initializer in LicensingUI does.
		/// </summary>
		public LicensedProduct Product
		{
			get;
			set;
		}

		public string Password
		{
			get
			{
				return this._password;
			}
			set
			{
				if (this._password != value)
				{
					this._password = value;
					this.NotifyPropertyChanged("Password");
				}
			}
		}

		public string WindowTitle
		{
			get
			{
				return string.Format("{0} Activation", this.Product.ProductName);
			}
		}

		public LicenseActivationWindowVM()
		{
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
