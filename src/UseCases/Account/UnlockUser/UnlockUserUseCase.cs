/*
 * Mirrors the lockout handler in reverse. It finds the account by email, calls Unlock, saves
 * against the version read beforehand and publishes the user's domain events.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;
using SeldeLia.DevKit.Identity.Exceptions;

namespace SeldeLia.DevKit.Identity.UseCases.Account.UnlockUser;

internal class UnlockUserUseCase :
    BaseCommandHandler,
    IRequestHandler<UnlockUserRequest, CommandResult>
{
  private readonly IUserRepository _userRepository;

  public UnlockUserUseCase(
    IUserRepository userRepository,
    IRequestDispatcher requestDispatcher,
    ILogger<UnlockUserUseCase> logger)
    : base(requestDispatcher, logger)
  {
    _userRepository = userRepository;
  }

  public async Task<CommandResult> Handle(UnlockUserRequest request, CancellationToken cancellationToken)
  {
    var user = await _userRepository.GetByEmailAsync(request.Email);

    // A missing email throws UserNotFound with the email given, before any change.
    if (user is null)
      throw AuthorizationExceptions.UserNotFound(request.Email);

    var oldVersion = user.Version;
    user.Unlock();
    // Saving comes before publishing, so a failed concurrency check leaves no events sent.
    await _userRepository.ConcurrencySafeUpdateAsync(user, oldVersion);
    await PublishDomainEventsAsync(user.GetDomainEvents());

    return CommandResult.Create("", user.Id);
  }
}
