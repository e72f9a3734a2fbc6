/*
 * Checks how LicenseStatusWindowVM turns trial and subscription dates into short-date strings and
 * signed whole-day counts, and that setting an end date notifies the strings bound to it only when
 * the value really changes.
 */
using System;
using System.Collections.Generic;
using Calrerel.Licensing.UI.ViewModel;
using Xunit;

namespace Calrerel.Licensing.UI.Tests
{
	/// <summary>
	/// The status window's view model: the strings its labels bind and the days left.
	/// </summary>
	public class LicenseStatusWindowVMTests
	{
		[Fact]
		public void DatesAndDaysLeft_AreShownForTrialAndSubscription()
		{
			// Every date is an offset from DateTime.Today, so the expected day counts do not
			// depend on the time of day the test runs.
			DateTime today = DateTime.Today;
			var vm = new LicenseStatusWindowVM
			{
				TrialStartDate = today.AddDays(-20),
				TrialEndDate = today.AddDays(10),
				SubStartDate = today.AddDays(-400),
				SubEndDate = today.AddDays(-3)
			};

			Assert.Equal(today.AddDays(-20).ToShortDateString(), vm.TrialStart);
			Assert.Equal(today.AddDays(10).ToShortDateString(), vm.TrialEnd);
			Assert.Equal("10", vm.TrialDaysLeftStr);
			Assert.Equal(today.AddDays(-400).ToShortDateString(), vm.SubStart);
			Assert.Equal(today.AddDays(-3).ToShortDateString(), vm.SubEnd);
			// An end date three days ago gives "-3": past dates keep their negative count.
			Assert.Equal("-3", vm.SubDaysLeftStr);
		}

		[Fact]
		public void DaysLeft_CountsWholeDaysTowardZero()
		{
			DateTime today = DateTime.Today;
			// 3.75 days ahead gives 3 and 12 hours back gives 0, so fractions are cut toward zero;
			// rounding down would give -1 for the second.
			var vm = new LicenseStatusWindowVM { TrialEndDate = today.AddDays(3.75), SubEndDate = today.AddHours(-12) };

			Assert.Equal(3, vm.TrialDaysLeft);
			Assert.Equal(0, vm.SubDaysLeft);
		}

		[Fact]
		public void NewEndDate_NotifiesTheBoundStrings_AndTheSameDateNothing()
		{
			DateTime end = DateTime.Today.AddDays(5);
			var vm = new LicenseStatusWindowVM();
			var changed = new List<string>();
			vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

			vm.TrialEndDate = end;
			Assert.Contains("TrialDaysLeftStr", changed);
			Assert.Contains("TrialEnd", changed);

			changed.Clear();
			// Setting the same date again raises no PropertyChanged at all.
			vm.TrialEndDate = end;
			Assert.Empty(changed);
		}
	}
}
