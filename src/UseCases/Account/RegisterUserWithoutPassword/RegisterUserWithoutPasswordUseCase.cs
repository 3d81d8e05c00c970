/*
 * Creates a password-less account by email and name, marks its email confirmed, stores it and
 * publishes its domain events. When the new user has UserType.User, it then publishes a
 * UserRegistered integration event.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Contracts.IntegrationEvents;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Identity.UseCases.Account.RegisterUserWithoutPassword;

internal class RegisterUserWithoutPasswordUseCase :
    BaseCommandHandler,
    IRequestHandler<RegisterUserWithoutPasswordRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;

    public RegisterUserWithoutPasswordUseCase(
        IUserRepository userRepository,
        IRequestDispatcher requestDispatcher,
        ILogger<RegisterUserWithoutPasswordUseCase> logger)
        : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
    }

    public async Task<CommandResult> Handle(RegisterUserWithoutPasswordRequest request, CancellationToken cancellationToken)
    {
        // Unlike RegisterUserUseCase, no password service is passed to the factory here.
        var user = User.RegisterUserWithoutPassword(_userRepository, request.Email, request.Name);
        // Confirmation happens before AddAsync, so the record is stored already confirmed. Any
        // events from both calls are read together by GetDomainEvents below.
        user.ConfirmEmail();

        await _userRepository.AddAsync(user);
        await PublishDomainEventsAsync(user.GetDomainEvents());
        await PublishIntegrationEvent(user);
        return CommandResult.Create("", user.Id);
    }

    /// <summary>
    /// Returns without publishing when the built user's Type is anything other than UserType.User.
    /// </summary>
    private async Task PublishIntegrationEvent(User user)
    {
        if (user.Type != UserType.User)
            return;

        var integrationEvent = new UserRegistered(
            user.Id,
            user.Email,
            user.Name);

        await PublishIntegrationEventAsync(integrationEvent);
    }
}
