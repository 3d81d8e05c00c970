/*
 * Marks a user's email as confirmed. The user is found by the address in the request, not by the
 * current user. ConfirmEmail updates the entity, the save is checked against the version read
 * beforehand, and the domain events are published after saving.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using Microsoft.Extensions.Logging;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.ConfirmUserEmail
{
    internal class ConfirmUserEmailUseCase :
        BaseCommandHandler,
        IRequestHandler<ConfirmUserEmailRequest, CommandResult>
    {
        private readonly IUserRepository _userRepository;

        public ConfirmUserEmailUseCase(IUserRepository userRepository, IRequestDispatcher requestDispatcher,
            ILogger<ConfirmUserEmailUseCase> logger) : base(requestDispatcher, logger)
        {
            _userRepository = userRepository;
        }

        public async Task<CommandResult> Handle(ConfirmUserEmailRequest request, CancellationToken cancellationToken)
        {
            var user = await _userRepository.GetByEmailAsync(request.Email);

            // The not-found error carries the email that was searched for.
            if (user == null) throw AuthorizationExceptions.UserNotFound(request.Email);

            // The version is taken before ConfirmEmail changes the entity, for the concurrency
            // check in the update.
            int oldVersion = user.Version;

            user.ConfirmEmail();

            await _userRepository.ConcurrencySafeUpdateAsync(user, oldVersion);

            // Events are sent only once the update has returned.
            await PublishDomainEventsAsync(user.GetDomainEvents());

            return CommandResult.Create(string.Empty, user.Id);
        }
    }
}
