/*
 * Turns two-factor on or off for the user found by id through EnableTwoFactor or DisableTwoFactor.
 * It then saves under a version check and publishes the user's domain events.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Core.Helpers;
using System.Threading;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Identity.UseCases.Account.SetUserTwoFactor;

internal class SetUserTwoFactorUseCase :
    BaseCommandHandler,
    IRequestHandler<SetUserTwoFactorRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;

    public SetUserTwoFactorUseCase(
        IUserRepository userRepository,
        IRequestDispatcher requestDispatcher,
        ILogger<SetUserTwoFactorUseCase> logger)
        : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
    }

    public async Task<CommandResult> Handle(SetUserTwoFactorRequest request, CancellationToken cancellationToken)
    {
        var user = await _userRepository.GetByIdAsync(request.UserId);

        // An unknown id throws UserNotFound, and nothing changes.
        if (user is null)
            throw AuthorizationExceptions.UserNotFound(request.UserId);

        // The version is read before either call so the update is checked against the state as
        // loaded.
        var oldVersion = user.Version;
        if (request.TwoFactorEnabled)
        {
            user.EnableTwoFactor();
        }
        else
        {
            user.DisableTwoFactor();
        }

        // Events are published only after the save returns; a concurrency failure there throws and
        // leaves them unpublished.
        await _userRepository.ConcurrencySafeUpdateAsync(user, oldVersion);
        await PublishDomainEventsAsync(user.GetDomainEvents());

        return CommandResult.Create("", user.Id);
    }
}
