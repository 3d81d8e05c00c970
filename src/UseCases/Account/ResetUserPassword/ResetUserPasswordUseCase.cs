/*
 * Resets an account's password to a random value. The contact is matched by email or mobile, an
 * OTP is recorded and the password is replaced with the same generated string. The user is then
 * saved under a version check and its events are published. The handler returns a localized
 * message naming the contact.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Identity.Domain.Users;
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Core.Helpers;
using System.Threading;
using System.Threading.Tasks;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using SeldeLia.DevKit.Identity.Exceptions;

namespace SeldeLia.DevKit.Identity.UseCases.Account.ResetUserPassword;

internal class ResetUserPasswordUseCase :
    BaseCommandHandler,
    IRequestHandler<ResetUserPasswordRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;
    private readonly IPasswordService _passwordService;
    private readonly IStringLocalizer<IdentityResource> _localizer;

    public ResetUserPasswordUseCase(
        IUserRepository userRepository,
        IRequestDispatcher requestDispatcher,
        IPasswordService passwordService,
        IStringLocalizer<IdentityResource> localizer,
        ILogger<ResetUserPasswordUseCase> logger)
        : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
        _passwordService = passwordService;
        _localizer = localizer;
    }

    public async Task<CommandResult> Handle(ResetUserPasswordRequest request, CancellationToken cancellationToken)
    {
        // The contact is tried as an email first, and only if no user matches is it tried as a
        // mobile number. When both lookups miss, UserNotFound carries the raw contact.
        var user = await _userRepository.GetByEmailAsync(request.Contact);

        if (user is null)
        {
            user = await _userRepository.GetByMobileAsync(request.Contact);

            if (user is null)
                throw AuthorizationExceptions.UserNotFound(request.Contact);
        }

        var oldVersion = user.Version;

        // One 8-character string feeds both CreateOtp, tagged ResetPassword with the contact, and
        // ResetPassword, so the OTP and the new password come from the same value.
        var newPassword = RandomDataGenerator.GetRandomString(8);
        user.CreateOtp(_passwordService, newPassword, request.Contact, OtpType.ResetPassword);
        user.ResetPassword(_passwordService, newPassword);

        await _userRepository.ConcurrencySafeUpdateAsync(user, oldVersion);
        await PublishDomainEventsAsync(user.GetDomainEvents());

        return CommandResult.Create(string.Format(_localizer[IdentityResource.User_Password_Reset], request.Contact), user.Id);
    }
}
