/*
 * Emails a welcome message after a user registers, whether with a password or without one. Both
 * notifications lead to the same send routine, which uses the user's email and name. A settings
 * flag can switch the email off, and then only a log line is written. The subject and HTML body
 * come from the email settings, with the application name, user name and email filled in.
 */
using System.Net;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Contracts.Dtos.Settings;
using SeldeLia.DevKit.Contracts.IntegrationEvents;
using SeldeLia.DevKit.Contracts.Models;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Identity.Domain.Users;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Identity.Consumers
{
    internal class SendWelcomeEmailOnRegister : INotificationHandler<UserRegistered>, INotificationHandler<UserRegisteredWithoutPassword>
    {
        private readonly IEmailService _emailService;
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Set once in the constructor, so the enable flag is read from the identity settings
        /// object held since this handler was built, while the email templates are fetched again on
        /// every send.
        /// </summary>
        private readonly GetIdentitySettingDto _identitySettings;
        private readonly ILogger<SendUserPasswordToUserMobile> _logger;
        private readonly ISettingAccessorService _settingAccessorService;

        public SendWelcomeEmailOnRegister
        (
            ISettingAccessorService settingAccessorService,
            IEmailService emailService,
            ApplicationSettings applicationSettings,
            ILogger<SendUserPasswordToUserMobile> logger
        )
        {
            _emailService = emailService;
            _applicationSettings = applicationSettings;
            _identitySettings = settingAccessorService.Settings.Identity;
            _logger = logger;
            _settingAccessorService = settingAccessorService;
        }

        public async Task Handle(UserRegistered request, CancellationToken cancellationToken)
        {
            await SendWelcomeEmail(request.Email, request.Name);
        }

        public async Task Handle(UserRegisteredWithoutPassword request, CancellationToken cancellationToken)
        {
            await SendWelcomeEmail(request.Email, request.Name);
        }

        private async Task SendWelcomeEmail(string email, string name)
        {
            if (!_identitySettings.SendWelcomeEmailOnRegister)
            {
                _logger.LogInformation("Welcome email on register is ignored  because it is disabled in settings.");
                return;
            }

            var emailSettings = _settingAccessorService.Settings.Email;
            string subject = emailSettings.WelcomeSubject.Replace("{APPLICATION_NAME}", _applicationSettings.Default.Name);
            // The user name and email are HTML-encoded because the body is sent as HTML, so a name
            // like "Ann <A>" is inserted as "Ann &lt;A&gt;", as text rather than markup.
            string body = emailSettings.WelcomeTemplate
                            .Replace("{APPLICATION_NAME}", _applicationSettings.Default.Name)
                            .Replace("{USER_NAME}", WebUtility.HtmlEncode(name))
                            .Replace("{APPLICATION_NAME}", _applicationSettings.Default.Name)
                            .Replace("{USER_EMAIL}", WebUtility.HtmlEncode(email));
            await _emailService.Send(email, subject, body, isBodyHtml: true);
            _logger.LogInformation("Sent welcome email to {UserEmail}", email);
        }
    }
}
