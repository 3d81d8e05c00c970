/*
 * Marks a user's mobile as confirmed. The user is found by the number in the request, not by the
 * current user. ConfirmMobile updates the entity, the save is checked against the version read
 * beforehand, and the domain events are published after saving.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using Microsoft.Extensions.Logging;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.ConfirmUserMobile
{
    internal class ConfirmUserMobileUseCase :
        BaseCommandHandler,
        IRequestHandler<ConfirmUserMobileRequest, CommandResult>
    {
        private readonly IUserRepository _userRepository;

        public ConfirmUserMobileUseCase(IUserRepository userRepository, IRequestDispatcher requestDispatcher,
            ILogger<ConfirmUserMobileUseCase> logger) : base(requestDispatcher, logger)
        {
            _userRepository = userRepository;
        }

        public async Task<CommandResult> Handle(ConfirmUserMobileRequest request, CancellationToken cancellationToken)
        {
            var user = await _userRepository.GetByMobileAsync(request.Mobile);

            // The not-found error carries the mobile number that was searched for.
            if (user == null) throw AuthorizationExceptions.UserNotFound(request.Mobile);

            // The version is taken before ConfirmMobile changes the entity, for the concurrency
            // check in the update.
            int oldVersion = user.Version;

            user.ConfirmMobile();

            await _userRepository.ConcurrencySafeUpdateAsync(user, oldVersion);

            // Events are sent only once the update has returned.
            await PublishDomainEventsAsync(user.GetDomainEvents());

            return CommandResult.Create(string.Empty, user.Id);
        }
    }
}
