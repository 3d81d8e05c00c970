/*
 * Changes the signed-in user's password. The handler loads the user by the current user's id,
 * checks the old password and sets the new one. It then saves with a version check and publishes
 * the user's domain events. A missing user raises an authorization exception instead of returning
 * a result.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Identity.UseCases.Account.ChangeUserPassword
{
    internal class ChangeUserPasswordUseCase : BaseCommandHandler,
		MediatR.IRequestHandler<ChangeUserPasswordRequest, CommandResult>
    {
	    private readonly IUserRepository _userRepository;
	    private readonly IPasswordService _passwordService;
	    private readonly ICurrentUser _currentUser;

	    public ChangeUserPasswordUseCase(
		    IUserRepository userRepository,
		    IRequestDispatcher requestDispatcher,
		    IPasswordService passwordService,
		    ICurrentUser currentUser,
		    ILogger<ChangeUserPasswordUseCase> logger) : base(requestDispatcher, logger) {

		    _userRepository = userRepository;
		    _passwordService = passwordService;
		    _currentUser = currentUser;
	    }

        public async Task<CommandResult> Handle(ChangeUserPasswordRequest request, CancellationToken cancellationToken)
        {
	        // The user id comes from ICurrentUser rather than the request; the request supplies
	        // only the two passwords used here.
	        var user = await _userRepository.GetByIdAsync(_currentUser.GetUserId());

	        if (user == null)
	        {
		        throw AuthorizationExceptions.UserNotFound(_currentUser.GetUserId());
	        }

            // The version is read before any change to the user, so ConcurrencySafeUpdateAsync
            // receives the version that was loaded.
            var oldVersion = user.Version;

	        // The old password is checked before ChangePassword replaces it.
	        user.ValidatePassword(_passwordService, request.OldPassword);
	        user.ChangePassword(_passwordService, request.NewPassword);
	        
	        await _userRepository.ConcurrencySafeUpdateAsync(user, oldVersion);

	        // Events are published only after the update call has completed.
	        await PublishDomainEventsAsync(user.GetDomainEvents());
            
            return CommandResult.Create(string.Empty, user.Id);
        }
    }
}
