/*
 * Sends a one-time password by SMS when an OtpCreated notification arrives for a mobile contact,
 * mirroring the email handler for the same notification. Handle returns at once for any contact
 * type other than Mobile, then chooses one of three SMS templates by OTP type. Each message is
 * built from the template read from the SMS settings at send time. It is then passed with the
 * contact number to the SMS service, with no subject.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Identity.Domain.Users;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Identity.Consumers
{
    internal class SendUserPasswordToUserMobile(
        ISettingAccessorService settingAccessorService,
        ISmsService smsService,
        Contracts.Models.ApplicationSettings applicationSettings,
        ILogger<SendUserPasswordToUserMobile> logger
    ) : INotificationHandler<OtpCreated>
    {
        private readonly ISmsService _smsService = smsService;
        private readonly Contracts.Models.ApplicationSettings _applicationSettings = applicationSettings;
        private readonly ILogger<SendUserPasswordToUserMobile> _logger = logger;
        private readonly ISettingAccessorService _settingAccessorService = settingAccessorService;
        public async Task Handle(OtpCreated request, CancellationToken cancellationToken)
        {
            if (request.ContactType != ContactType.Mobile)
            {
                return;
            }

            // With no default case, an OtpType value other than these three sends nothing.
            switch (request.OtpType)
            {
                case OtpType.TwoFactor:
                    {
                        await SendTwoFactorSms(request);
                        break;
                    }
                case OtpType.Confirmation:
                    {
                        await SendConfirmationSms(request);
                        break;
                    }
                case OtpType.ResetPassword:
                    {
                        await SendResetPasswordSms(request);
                        break;
                    }
            }
        }

        private async Task SendResetPasswordSms(OtpCreated request)
        {
            // Here the password token is replaced before the application name, the reverse of the
            // email handler; for "{PASSWORD} is your {APPLICATION_NAME} code" with password "4821"
            // and name "Shop", the text becomes "4821 is your Shop code".
            string message = _settingAccessorService.Settings.Sms.ResetPasswordTemplate
                .Replace("{PASSWORD}", request.Password)
                .Replace("{APPLICATION_NAME}", _applicationSettings.Default.Name);
            _smsService.Send(request.Contact, message);
            _logger.LogInformation("Sent password SMS to {UserMobile}", request.Contact);
        }

        private async Task SendConfirmationSms(OtpCreated request)
        {
            // Reads the mobile confirmation template from the SMS settings, which is separate from
            // the email confirmation template in the email settings.
            string message = _settingAccessorService.Settings.Sms.MobileConfirmationTemplate
                .Replace("{PASSWORD}", request.Password)
                .Replace("{APPLICATION_NAME}", _applicationSettings.Default.Name);
            _smsService.Send(request.Contact, message);
            _logger.LogInformation("Sent confirmation SMS to {UserMobile}", request.Contact);
        }

        private async Task SendTwoFactorSms(OtpCreated request)
        {
            string message = _settingAccessorService.Settings.Sms.TwoFactorTemplate
                .Replace("{PASSWORD}", request.Password)
                .Replace("{APPLICATION_NAME}", _applicationSettings.Default.Name);
            _smsService.Send(request.Contact, message);
            _logger.LogInformation("Sent two-factor SMS to {UserMobile}", request.Contact);
        }
    }
}
