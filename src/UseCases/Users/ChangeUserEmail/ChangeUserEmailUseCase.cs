using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using SeldeLia.DevKit.Identity.Resources;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Identity.UseCases.Users.ChangeUserEmail;

/// <summary>
/// Use case to handle changing a user's email address.
/// </summary>
internal class ChangeUserEmailUseCase : BaseCommandHandler,
    IRequestHandler<ChangeUserEmailRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;
    private readonly ICurrentUser _currentUser;

    /// <summary>
    /// Initializes a new instance of the <see cref="ChangeUserEmailUseCase"/> class.
    /// </summary>
    /// <param name="userRepository">The user repository.</param>
    /// <param name="requestDispatcher">The request dispatcher.</param>
    /// <param name="currentUser">The current user service.</param>
    /// <param name="logger">The logger instance.</param>
    public ChangeUserEmailUseCase(IUserRepository userRepository,
        IRequestDispatcher requestDispatcher,
        ICurrentUser currentUser,
        ILogger<ChangeUserEmailUseCase> logger) : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
        _currentUser = currentUser;
    }

    /// <summary>
    /// Handles the change user email request.
    /// </summary>
    /// <param name="request">The change email request containing the new email.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The command result.</returns>
    public async Task<CommandResult> Handle(ChangeUserEmailRequest request,
        CancellationToken cancellationToken)
    {
        // The user is always the caller, never one named in the request, so this handler cannot
        // change another account's e-mail.
        var user = await _userRepository.GetByIdAsync(_currentUser.GetUserId());
        if (user is null)
        {
            throw AuthorizationExceptions.UserNotFound(_currentUser.GetUserId());
        }

        // The version is captured before the change so the update can reject a save if the user
        // was modified by someone else in between.
        var lastUserVersion = user.Version;
        // The repository is passed in so the domain method can consult it while changing the
        // address.
        user.ChangeEmail(_userRepository, request.Email);
        await _userRepository.ConcurrencySafeUpdateAsync(user, lastUserVersion);
        // Events are published only after the update succeeds; a failed concurrent save throws
        // first and nothing is announced.
        await PublishDomainEventsAsync(user.GetDomainEvents());
        return CommandResult.Create(string.Empty, user.Id);
    }
}
