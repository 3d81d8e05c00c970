/*
 * Sends a one-time password by email when an OtpCreated notification arrives for an email contact.
 * Handle returns early for any contact type other than Email, then picks a template and subject by
 * OTP type. The mobile handler listens to the same notification and skips email contacts, so each
 * contact type is served by one handler. Every send reads the email settings from the accessor at
 * that moment, fills two placeholders and sends the result as an HTML body.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Contracts.Models;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Identity.Domain.Users;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Identity.Consumers
{
    internal class SendUserPasswordToUserEmail(
        ISettingAccessorService settingAccessorService,
        IEmailService emailService,
        ApplicationSettings applicationSettings,
        ILogger<SendUserPasswordToUserEmail> logger
    ) : INotificationHandler<OtpCreated>
    {
        private readonly IEmailService _emailService = emailService;
        private readonly ApplicationSettings _applicationSettings = applicationSettings;
        private readonly ILogger<SendUserPasswordToUserEmail> _logger = logger;
        private readonly ISettingAccessorService _settingAccessorService = settingAccessorService;

        public async Task Handle(OtpCreated request, CancellationToken cancellationToken)
        {
            if (request.ContactType != ContactType.Email)
            {
                return;
            }

            // With no default case, an OtpType value outside these three cases returns without
            // sending anything.
            switch (request.OtpType)
            {
                case OtpType.TwoFactor:
                    {
                        await SendTwoFactorEmail(request);
                        break;
                    }
                case OtpType.Confirmation:
                    {
                        await SendConfirmationEmail(request);
                        break;
                    }
                case OtpType.ResetPassword:
                    {
                        await SendResetPasswordEmail(request);
                        break;
                    }
            }
        }

        private async Task SendResetPasswordEmail(OtpCreated request)
        {
            var emailSettings = _settingAccessorService.Settings.Email;
            // Each Replace swaps every occurrence of its token, and the application name is filled
            // first; for a template "{APPLICATION_NAME} code: {PASSWORD}" with name "Shop" and
            // password "4821", the body becomes "Shop code: 4821".
            string body = emailSettings.ResetPasswordTemplate
                            .Replace("{APPLICATION_NAME}", _applicationSettings.Default.Name)
                            .Replace("{PASSWORD}", request.Password);
            // The subject is used exactly as stored in settings; unlike the welcome email, none of
            // its placeholders are replaced.
            _emailService.Send(request.Contact, emailSettings.ResetPasswordSubject, body, isBodyHtml: true);
            _logger.LogInformation("Sent password email to {UserEmail}", request.Contact);
        }

        private async Task SendConfirmationEmail(OtpCreated request)
        {
            var emailSettings = _settingAccessorService.Settings.Email;
            // Uses the same two tokens in the same order as the reset template, but with the
            // confirmation template and subject.
            string body = emailSettings.EmailConfirmationTemplate
                            .Replace("{APPLICATION_NAME}", _applicationSettings.Default.Name)
                            .Replace("{PASSWORD}", request.Password);
            _emailService.Send(request.Contact, emailSettings.EmailConfirmationSubject, body, isBodyHtml: true);
            _logger.LogInformation("Sent confirmation email to {UserEmail}", request.Contact);
        }

        private async Task SendTwoFactorEmail(OtpCreated request)
        {
            var emailSettings = _settingAccessorService.Settings.Email;
            string body = emailSettings.TwoFactorTemplate
                            .Replace("{APPLICATION_NAME}", _applicationSettings.Default.Name)
                            .Replace("{PASSWORD}", request.Password);
            _emailService.Send(request.Contact, emailSettings.TwoFactorSubject, body, isBodyHtml: true);
            _logger.LogInformation("Sent two-factor email to {UserEmail}", request.Contact);
        }
    }
}
