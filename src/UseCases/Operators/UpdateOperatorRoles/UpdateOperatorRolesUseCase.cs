using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Identity.UseCases.Operators.UpdateOperatorRoles;

/// <summary>
/// Use case to update operator's roles.
/// </summary>
internal class UpdateOperatorRolesUseCase : BaseCommandHandler,
    IRequestHandler<UpdateOperatorRolesRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;
    private readonly IRoleAccessorService _roleAccessorService;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateOperatorRolesUseCase"/> class.
    /// </summary>
    /// <param name="userRepository">The user repository.</param>
    /// <param name="requestDispatcher">The request dispatcher.</param>
    /// <param name="roleAccessorService">The role accessor service.</param>
    /// <param name="logger">The logger instance.</param>
    public UpdateOperatorRolesUseCase(IUserRepository userRepository,
        IRequestDispatcher requestDispatcher,
        IRoleAccessorService roleAccessorService,
        ILogger<UpdateOperatorRolesUseCase> logger) : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
        _roleAccessorService = roleAccessorService;
    }

    /// <summary>
    /// Handles the update operator roles request.
    /// </summary>
    /// <param name="request">The update operator roles request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The command result.</returns>
    public async Task<CommandResult> Handle(UpdateOperatorRolesRequest request, CancellationToken cancellationToken)
    {
        var user = await _userRepository.GetByIdAsync(request.UserId);
        if (user is null)
        {
            throw AuthorizationExceptions.UserNotFound(request.UserId);
        }

        // Every requested name must match an existing role's system name; the first unknown one
        // throws and nothing is saved.
        var roles = await _roleAccessorService.GetRoles();
        foreach (var roleSystemName in request.Roles)
        {
            if (!roles.Any(r => r.SystemName == roleSystemName))
            {
                throw AuthorizationExceptions.RoleNotFound(roleSystemName);
            }
        }

        // The version is taken after validation but before the change so the save rejects a
        // concurrent update of the same user.
        var lastUserVersion = user.Version;
        // The requested list replaces the assigned roles as a whole.
        user.UpdateRoles(request.Roles);
        await _userRepository.ConcurrencySafeUpdateAsync(user, lastUserVersion);
        await PublishDomainEventsAsync(user.GetDomainEvents());
        return CommandResult.Create(string.Empty, user.Id);
    }
}
