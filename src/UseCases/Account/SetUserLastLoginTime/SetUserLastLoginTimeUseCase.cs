/*
 * Stamps the current time as the last login of the user found by id. It saves the user against the
 * version read before the change and then publishes the user's domain events.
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

namespace SeldeLia.DevKit.Identity.UseCases.Account.SetUserLastLoginTime;

internal class SetUserLastLoginTimeUseCase :
    BaseCommandHandler,
    IRequestHandler<SetUserLastLoginTimeRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;

    public SetUserLastLoginTimeUseCase(
        IUserRepository userRepository,
        IRequestDispatcher requestDispatcher,
        ILogger<SetUserLastLoginTimeUseCase> logger)
        : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
    }

    public async Task<CommandResult> Handle(SetUserLastLoginTimeRequest request, CancellationToken cancellationToken)
    {
        var user = await _userRepository.GetByIdAsync(request.UserId);

        // An unknown id throws UserNotFound, and nothing is written.
        if (user is null)
            throw AuthorizationExceptions.UserNotFound(request.UserId);

        // The version is captured before SetLastLoginTimeToNow so the concurrency check compares
        // against the loaded state. A failing save throws before any event is published.
        var oldVersion = user.Version;
        user.SetLastLoginTimeToNow();

        await _userRepository.ConcurrencySafeUpdateAsync(user, oldVersion);
        await PublishDomainEventsAsync(user.GetDomainEvents());

        return CommandResult.Create("", user.Id);
    }
}
