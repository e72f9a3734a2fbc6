/*
 * Validates and deactivates the product's license through an online licensing service, and keeps
 * the outcome in the static LFTRibbon.눚 field that CheckLicense returns. CheckLicense validates
 * once. If the field is false after that, it shows the activation dialog and validates again.
 * ValidateLicense turns each status into a value for that field and a message box.
 * DeactivateLicense clears the field only when deactivation succeeds. Both entry points build the
 * same product descriptor, and each turns an exception into a log entry plus a message box.
 */
using System;
using Calrerel.ConduitStudio.Revit;
using WPF = System.Windows;
using MB = System.Windows.MessageBoxButton;
using MI = System.Windows.MessageBoxImage;

#nullable enable
namespace LicenseCheck;

internal class LicenseManager
{
    /// <summary>
    /// Time of the last expiry warning. It starts at DateTime.MinValue, so the first near-expiry
    /// validation always warns. Because it is static, it holds across calls, which spaces warnings
    /// at least six hours apart.
    /// </summary>
    private static DateTime lastExpirationWarning = DateTime.MinValue;

    internal static bool CheckLicense()
    {
        try
        {
            Calrerel.Licensing.Web.ILicensingService licensingService = new Calrerel.Licensing.Web.OnlineLicensingService();
            var license = new Calrerel.Licensing.Web.LicensedProduct
            {
                ProductId = 0x57070, ProductName = electrical_conduit_studio.bu.눚눣(), ProductVersion = electrical_conduit_studio.bu.눚눘()
            };
            ValidateLicense(licensingService, license);
            // ValidateLicense leaves the field unchanged on LicenseInactive and on unlisted
            // statuses, so in those cases the value from before this call decides whether the
            // dialog opens.
            if (!LFTRibbon.눚)
            {
                new Calrerel.Licensing.UI.LicensingUI(licensingService).ShowLicenseActivationDialog(license);
                ValidateLicense(licensingService, license);
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one from the activation dialog, counts as unlicensed.
            LFTRibbon.눚 = false;
            LFTRibbon.Logger.Error(ex, electrical_conduit_studio.bu.눚뉹());
            WPF.MessageBox.Show(electrical_conduit_studio.bu.눚눰() + ex, electrical_conduit_studio.bu.눚눵(), MB.OK, MI.Exclamation);
        }

        if (!LFTRibbon.눚) LFTRibbon.Logger.Error(electrical_conduit_studio.bu.눚뉈());
        return LFTRibbon.눚;
    }

    private static void ValidateLicense(Calrerel.Licensing.Web.ILicensingService licensingService, Calrerel.Licensing.Web.LicensedProduct licensedProduct)
    {
        var licenseValidationResult = licensingService.ValidateLicense(licensedProduct);
        switch (licenseValidationResult.LicenseStatus)
        {
            case Calrerel.Licensing.Web.LicenseStatus.Valid:
                LFTRibbon.눚 = true;
                // Example: an expiry date ten days from today gives 10 and warns, and eleven days
                // gives 11 and does not. A date already past gives a negative count and also
                // warns.
                if (licenseValidationResult.ExpirationDate.HasValue &&
                    licenseValidationResult.ExpirationDate.HasValue &&
                    (licenseValidationResult.ExpirationDate.Value - DateTime.Today).Days <= 10 &&
                    DateTime.Now.CompareTo(lastExpirationWarning.AddHours(6)) > 0)
                {
                    lastExpirationWarning = DateTime.Now;
                    WPF.MessageBox.Show(electrical_conduit_studio.bu.눚눠() + licenseValidationResult.ExpirationDate.Value.ToShortDateString() +
                        electrical_conduit_studio.bu.눚뉃() + Environment.NewLine +
                        Environment.NewLine + electrical_conduit_studio.bu.눚뉟() + Environment.NewLine + Environment.NewLine + electrical_conduit_studio.bu.눚눹()
                        + Environment.NewLine + Environment.NewLine + electrical_conduit_studio.bu.눚눱(), electrical_conduit_studio.bu.눚눵(), MB.OK, MI.Asterisk);
                }
                break;
            // Only this status forces the field to false. LicenseInactive shows a message but
            // keeps the previous value.
            case Calrerel.Licensing.Web.LicenseStatus.UnknownLicenseError:
                LFTRibbon.눚 = false;

                break;
            case Calrerel.Licensing.Web.LicenseStatus.LicenseInactive:
                WPF.MessageBox.Show(electrical_conduit_studio.bu.눚눽(), electrical_conduit_studio.bu.눚눵(), MB.OK, MI.Exclamation);
                break;
        }
    }

    internal static bool DeactivateLicense(out string? errorMessage)
    {
        // Stays empty on success, on a null result and when the call throws. It is set to the
        // service's message only when a non-null result reports failure.
        errorMessage = string.Empty;
        try
        {
            Calrerel.Licensing.Web.ILicensingService service = new Calrerel.Licensing.Web.OnlineLicensingService();
            var product = new Calrerel.Licensing.Web.LicensedProduct
            {
                ProductId = 0x57070, ProductName = electrical_conduit_studio.bu.눚눣(), ProductVersion = electrical_conduit_studio.bu.눚눘()
            };
            var result = service.DeactivateLicense(product);
            if (result is not null)
            {
                if (result.DeactivationStatus == Calrerel.Licensing.Web.DeactivationStatus.Success)
                {
                    // Clearing the field makes a later CheckLicense open the activation dialog
                    // unless validation sets it to true again.
                    LFTRibbon.눚 = false;
                    return true;
                }

                errorMessage = result.ErrorMessage;
            }
        }
        catch (Exception ex)
        {
            LFTRibbon.Logger.Error(ex, electrical_conduit_studio.bu.눚뉓());
            WPF.MessageBox.Show(electrical_conduit_studio.bu.눚뉱() + ex, electrical_conduit_studio.bu.눚눵(), MB.OK, MI.Exclamation);
        }

        return false;
    }
}
