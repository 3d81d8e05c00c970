/*
 * Sets the given TwoFactorState on the user found by id and leaves how each state is applied to
 * User.SetTwoFactorState. It then saves under a version check and publishes domain events.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Identity.UseCases.Account.SetUserTwoFactorState;

internal class SetUserTwoFactorStateUseCase :
    BaseCommandHandler,
    IRequestHandler<SetUserTwoFactorStateRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;

    public SetUserTwoFactorStateUseCase(
        IUserRepository userRepository,
        IRequestDispatcher requestDispatcher,
        ILogger<SetUserTwoFactorStateUseCase> logger)
        : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
    }

    public async Task<CommandResult> Handle(SetUserTwoFactorStateRequest request, CancellationToken cancellationToken)
    {
        var user = await _userRepository.GetByIdAsync(request.UserId);

        if (user is null)
            throw AuthorizationExceptions.UserNotFound(request.UserId);

        // Captured before SetTwoFactorState so ConcurrencySafeUpdateAsync gets the version as
        // loaded; a missing user has already thrown UserNotFound above.
        var oldVersion = user.Version;
        user.SetTwoFactorState(request.TwoFactorState);

        // The save must finish before events go out; if it throws, none are published.
        await _userRepository.ConcurrencySafeUpdateAsync(user, oldVersion);
        await PublishDomainEventsAsync(user.GetDomainEvents());

        return CommandResult.Create("", user.Id);
    }
}
