/*
 * Handles the change-name command for the signed-in user. It loads that user by the current user
 * id and lets the entity apply the new name, passing in the repository. It then saves with a check
 * against the version read beforehand and publishes the entity's domain events.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using Microsoft.Extensions.Logging;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.ChangeUserName
{
    internal class ChangeUserNameUseCase :
        BaseCommandHandler,
        IRequestHandler<ChangeUserNameRequest, CommandResult>
    {
        private readonly IUserRepository _userRepository;
        private readonly ICurrentUser _currentUser;

        public ChangeUserNameUseCase(IUserRepository userRepository, IRequestDispatcher requestDispatcher,
            ICurrentUser currentUser, ILogger<ChangeUserNameUseCase> logger) : base(requestDispatcher, logger)
        {
            _userRepository = userRepository;
            _currentUser = currentUser;
        }

        public async Task<CommandResult> Handle(ChangeUserNameRequest request, CancellationToken cancellationToken)
        {
            var user = await _userRepository.GetByIdAsync(_currentUser.GetUserId());

            // A missing user throws, carrying the current user's id.
            if (user == null) throw AuthorizationExceptions.UserNotFound(_currentUser.GetUserId());

            // The version is read before the change, so the update can reject a save that collides
            // with another write.
            int oldVersion = user.Version;

            user.ChangeName(_userRepository, request.Name);

            await _userRepository.ConcurrencySafeUpdateAsync(user, oldVersion);

            // Publishing follows the save, so events from a save that throws are never sent.
            await PublishDomainEventsAsync(user.GetDomainEvents());

            return CommandResult.Create(string.Empty, user.Id);
        }
    }
}
