/*
 * Binding source for the license status window, showing trial and subscription periods. Setting a
 * start or end date also fills its short-date string. Setting an end date also recomputes the
 * days-left count, whose setter in turn fills its own string, and each step raises its own change
 * notification. All day counts are measured against the date captured when the instance was
 * created, so a long-lived instance keeps counting from that day.
 */
using System;
using System.ComponentModel;

namespace Calrerel.Licensing.UI.ViewModel
{
	public class LicenseStatusWindowVM : INotifyPropertyChanged
	{
		/// <summary>
		/// Captured once in the constructor; daysLeft measures against this value, not the current
		/// clock.
		/// </summary>
		private DateTime _today;

		private DateTime _trialStartDate;

		private string _trialStart;

		private DateTime _trialEndDate;

		private string _trialEnd;

		private DateTime _subStartDate;

		private string _subStart;

		private DateTime _subEndDate;

		private string _subEnd;

		private string _trialDaysLeftStr;

		private string _subDaysLeftStr;

		private int _trialDaysLeft;

		private int _subDaysLeft;

		public DateTime SubEndDate
		{
			get
			{
				// Returns only the date part, but the stored value may carry a time of day, and
				// that time still affects the days-left count.
				return this._subEndDate.Date;
			}
			set
			{
				if (this._subEndDate != value)
				{
					this._subEndDate = value;
					// Listeners see the updates in this order: SubDaysLeft and its string, then
					// SubEnd, then SubEndDate itself.
					this.SubDaysLeft = this.daysLeft(this._subEndDate);
					this.SubEnd = this._subEndDate.ToShortDateString();
					this.NotifyPropertyChanged("SubEndDate");
				}
			}
		}

		public string SubEnd
		{
			get
			{
				return this._subEnd;
			}
			set
			{
				if (this._subEnd != value)
				{
					this._subEnd = value;
					this.NotifyPropertyChanged("SubEnd");
				}
			}
		}

		public int SubDaysLeft
		{
			get
			{
				return this._subDaysLeft;
			}
			set
			{
				// This setter has no equality check, so it notifies on every assignment, even when
				// the value is unchanged.
				this._subDaysLeft = value;
				// string.Concat on the int yields its decimal text, so 5 becomes "5".
				this.SubDaysLeftStr = string.Concat(this._subDaysLeft);
				this.NotifyPropertyChanged("SubDaysLeft");
			}
		}

		public string SubDaysLeftStr
		{
			get
			{
				return this._subDaysLeftStr;
			}
			set
			{
				if (this._subDaysLeftStr != value)
				{
					this._subDaysLeftStr = value;
					this.NotifyPropertyChanged("SubDaysLeftStr");
				}
			}
		}

		public DateTime SubStartDate
		{
			get
			{
				return this._subStartDate.Date;
			}
			set
			{
				if (this._subStartDate != value)
				{
					this._subStartDate = value;
					this.SubStart = this._subStartDate.ToShortDateString();
					this.NotifyPropertyChanged("SubStartDate");
				}
			}
		}

		public string SubStart
		{
			get
			{
				return this._subStart;
			}
			set
			{
				if (this._subStart != value)
				{
					this._subStart = value;
					this.NotifyPropertyChanged("SubStart");
				}
			}
		}

		public int TrialDaysLeft
		{
			get
			{
				return this._trialDaysLeft;
			}
			set
			{
				this._trialDaysLeft = value;
				this.TrialDaysLeftStr = string.Concat(this._trialDaysLeft);
				this.NotifyPropertyChanged("TrialDaysLeft");
			}
		}

		public string TrialDaysLeftStr
		{
			get
			{
				return this._trialDaysLeftStr;
			}
			set
			{
				if (this._trialDaysLeftStr != value)
				{
					this._trialDaysLeftStr = value;
					this.NotifyPropertyChanged("TrialDaysLeftStr");
				}
			}
		}

		public DateTime TrialEndDate
		{
			get
			{
				return this._trialEndDate.Date;
			}
			set
			{
				if (this._trialEndDate != value)
				{
					this._trialEndDate = value;
					this.TrialDaysLeft = this.daysLeft(this._trialEndDate);
					this.TrialEnd = this._trialEndDate.ToShortDateString();
					this.NotifyPropertyChanged("TrialEndDate");
				}
			}
		}

		public string TrialEnd
		{
			get
			{
				return this._trialEnd;
			}
			set
			{
				if (this._trialEnd != value)
				{
					this._trialEnd = value;
					this.NotifyPropertyChanged("TrialEnd");
				}
			}
		}

		public DateTime TrialStartDate
		{
			get
			{
				// Unlike the other date getters, this one returns the stored value with its time
				// of day.
				return this._trialStartDate;
			}
			set
			{
				if (this._trialStartDate != value)
				{
					this._trialStartDate = value;
					this.TrialStart = this._trialStartDate.ToShortDateString();
					this.NotifyPropertyChanged("TrialStartDate");
				}
			}
		}

		public string TrialStart
		{
			get
			{
				return this._trialStart;
			}
			set
			{
				if (this._trialStart != value)
				{
					this._trialStart = value;
					this.NotifyPropertyChanged("TrialStart");
				}
			}
		}

		public LicenseStatusWindowVM()
		{
			// DateTime.Today is midnight, so an end date at midnight gives a whole number of days.
			this._today = DateTime.Today;
		}

		/// <summary>
		/// TimeSpan.Days truncates toward zero: an end date 3.5 days after today gives 3, half a
		/// day before gives 0, and 1.5 days before gives -1. An exception also yields -1, the same
		/// result as one day past.
		/// </summary>
		private int daysLeft(DateTime endDate)
		{
			int days;
			try
			{
				TimeSpan timeSpan = endDate - this._today;
				days = timeSpan.Days;
			}
			catch (Exception)
			{
				days = -1;
			}
			return days;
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
