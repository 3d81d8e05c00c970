/*
 * Locks out the account found by email and saves it under a version check, then publishes its
 * domain events and returns the user's id.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Exceptions;
using SeldeLia.DevKit.Identity.Domain.Users;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Identity.UseCases.Account.LockoutUser;

internal class LockoutUserUseCase :
    BaseCommandHandler,
    IRequestHandler<LockoutUserRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;

    public LockoutUserUseCase(
        IUserRepository userRepository,
        IRequestDispatcher requestDispatcher,
        ILogger<LockoutUserUseCase> logger)
        : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
    }

    public async Task<CommandResult> Handle(LockoutUserRequest request, CancellationToken cancellationToken)
    {
        var user = await _userRepository.GetByEmailAsync(request.Email);

        // A missing account ends the command with UserNotFound before anything changes.
        if (user is null)
            throw AuthorizationExceptions.UserNotFound(request.Email);

        // The version is read before Lockout so the update is checked against the state as loaded.
        // If the save throws, the domain events on the next line are never published.
        var oldVersion = user.Version;
        user.Lockout();
        await _userRepository.ConcurrencySafeUpdateAsync(user, oldVersion);
        await PublishDomainEventsAsync(user.GetDomainEvents());

        return CommandResult.Create("", user.Id);
    }
}
