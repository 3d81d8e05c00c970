/*
 * Bans or unbans the user found by id, refusing when the target is the caller. It then saves under
 * a version check and publishes the user's domain events.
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

namespace SeldeLia.DevKit.Identity.UseCases.Account.SetUserIsBanned;

internal class SetUserIsBannedUseCase :
    BaseCommandHandler,
    IRequestHandler<SetUserIsBannedRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;
    private readonly ICurrentUser _currentUser;

    public SetUserIsBannedUseCase(
        IUserRepository userRepository,
        IRequestDispatcher requestDispatcher,
        ICurrentUser currentUser,
        ILogger<SetUserIsBannedUseCase> logger)
        : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
        _currentUser = currentUser;
    }

    public async Task<CommandResult> Handle(SetUserIsBannedRequest request, CancellationToken cancellationToken)
    {
        var user = await _userRepository.GetByIdAsync(request.UserId);

        if (user is null)
            throw AuthorizationExceptions.UserNotFound(request.UserId);

        // The self-ban check runs after the lookup, so an unknown id fails with UserNotFound
        // first. It compares the caller's id from ICurrentUser with the loaded user's Id, and it
        // applies to unban requests too.
        if (_currentUser.GetUserId() == user.Id)
            throw AuthorizationExceptions.SelfBanIsNotAllowed();

        var oldVersion = user.Version;
        // IsBanned true calls Ban and false calls Unban; either way, the version captured above
        // guards the save.
        if (request.IsBanned)
        {
            user.Ban();
        }
        else
        {
            user.Unban();
        }

        await _userRepository.ConcurrencySafeUpdateAsync(user, oldVersion);
        await PublishDomainEventsAsync(user.GetDomainEvents());

        return CommandResult.Create("", user.Id);
    }
}
