/*
 * Handles the change-mobile command for the signed-in user. It loads that user by the current user
 * id and lets the entity change its mobile, passing in the repository. It then saves the user with
 * a version check and publishes the entity's domain events.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using Microsoft.Extensions.Logging;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.ChangeUserMobile
{
    internal class ChangeUserMobileUseCase :
        BaseCommandHandler,
        IRequestHandler<ChangeUserMobileRequest, CommandResult>
    {
        private readonly IUserRepository _userRepository;
        private readonly ICurrentUser _currentUser;

        public ChangeUserMobileUseCase(IUserRepository userRepository, IRequestDispatcher requestDispatcher,
            ICurrentUser currentUser, ILogger<ChangeUserMobileUseCase> logger) : base(requestDispatcher, logger)
        {
            _userRepository = userRepository;
            _currentUser = currentUser;
        }

        public async Task<CommandResult> Handle(ChangeUserMobileRequest request, CancellationToken cancellationToken)
        {
            var user = await _userRepository.GetByIdAsync(_currentUser.GetUserId());

            // A missing user throws, carrying the current user's id, instead of returning a failed
            // result.
            if (user == null) throw AuthorizationExceptions.UserNotFound(_currentUser.GetUserId());

            // The version is captured before the change, so the save can detect a write made by
            // someone else in the meantime.
            int oldVersion = user.Version;

            user.ChangeMobile(_userRepository, request.Mobile);

            await _userRepository.ConcurrencySafeUpdateAsync(user, oldVersion);

            // Events are published only after the save has completed, so a save that throws
            // publishes nothing.
            await PublishDomainEventsAsync(user.GetDomainEvents());

            // The result carries an empty message and the user's id.
            return CommandResult.Create(string.Empty, user.Id);
        }
    }
}
