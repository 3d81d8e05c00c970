using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using SeldeLia.DevKit.Identity.Resources;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Identity.UseCases.Otps.SetOtpAsUsed;

/// <summary>
/// Use case to mark an OTP as used for a user.
/// </summary>
internal class SetOtpAsUsedUseCase : BaseCommandHandler,
    IRequestHandler<SetOtpAsUsedRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="SetOtpAsUsedUseCase"/> class.
    /// </summary>
    /// <param name="userRepository">The user repository.</param>
    /// <param name="requestDispatcher">The request dispatcher.</param>
    /// <param name="logger">The logger instance.</param>
    public SetOtpAsUsedUseCase(IUserRepository userRepository,
        IRequestDispatcher requestDispatcher,
        ILogger<SetOtpAsUsedUseCase> logger) : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
    }

    /// <summary>
    /// Handles the set OTP as used request.
    /// </summary>
    /// <param name="request">The set OTP as used request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The command result.</returns>
    public async Task<CommandResult> Handle(SetOtpAsUsedRequest request,
        CancellationToken cancellationToken)
    {
        var user = await _userRepository.GetByIdAsync(request.UserId);
        if (user is null)
        {
            throw AuthorizationExceptions.UserNotFound(request.UserId);
        }

        // The version read before the change lets the save fail if another request updated this
        // user meanwhile, for example marking the same code twice.
        var lastUserVersion = user.Version;
        user.SetOtpAsUsed(request.OtpId);
        // Persisting comes before publishing so listeners never see an event for a change that was
        // not stored.
        await _userRepository.ConcurrencySafeUpdateAsync(user, lastUserVersion);
        await PublishDomainEventsAsync(user.GetDomainEvents());
        return CommandResult.Create(string.Empty, user.Id);
    }
}
