using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Resources;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Domain.Events;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Identity.UseCases.Operators.UpdateOperatorsRoleName;

/// <summary>
/// Use case to update operator's role name in all users.
/// </summary>
internal class UpdateOperatorsRoleNameUseCase : BaseCommandHandler,
    IRequestHandler<UpdateOperatorsRoleNameRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateOperatorsRoleNameUseCase"/> class.
    /// </summary>
    /// <param name="userRepository">The user repository.</param>
    /// <param name="requestDispatcher">The request dispatcher.</param>
    /// <param name="logger">The logger instance.</param>
    public UpdateOperatorsRoleNameUseCase(
        IUserRepository userRepository,
        IRequestDispatcher requestDispatcher,
        ILogger<UpdateOperatorsRoleNameUseCase> logger) : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
    }

    /// <summary>
    /// Handles the update role name request.
    /// </summary>
    /// <param name="request">The update role name request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The command result.</returns>
    public async Task<CommandResult> Handle(UpdateOperatorsRoleNameRequest request,
        CancellationToken cancellationToken)
    {
        // Only users currently holding the old role name are loaded and changed.
        var users = await _userRepository.GetByRoleName(request.OldRoleName);
        var events = new List<IDomainEvent>();
        foreach (var user in users)
        {
            user.UpdateRoleName(request.OldRoleName, request.NewRoleName);
            // Events are collected from every user first and published after all users are saved
            // together.
            events.AddRange(user.GetDomainEvents());
        }

        // This bulk save takes no version, so unlike the single-user handlers it does not guard
        // against concurrent changes.
        await _userRepository.UpdateManyAsync(users);
        await PublishDomainEventsAsync(events);
        // No single entity is affected, so the result carries empty identifiers.
        return CommandResult.Create(string.Empty, string.Empty);
    }
}
