/*
 * Builds a user or operator account through the User factory methods, stores it and publishes its
 * domain events. For plain users only, it then also publishes a UserRegistered integration event.
 * The steps run as add, domain events, integration event, so a failed insert publishes nothing.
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

namespace SeldeLia.DevKit.Identity.UseCases.Account.RegisterUser;

internal class RegisterUserUseCase :
    BaseCommandHandler,
    IRequestHandler<RegisterUserRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;
    private readonly IPasswordService _passwordService;

    public RegisterUserUseCase(
        IUserRepository userRepository,
        IPasswordService passwordService,
        IRequestDispatcher requestDispatcher,
        ILogger<RegisterUserUseCase> logger)
        : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
        _passwordService = passwordService;
    }

    public async Task<CommandResult> Handle(RegisterUserRequest request, CancellationToken cancellationToken)
    {
        User user;
        // Only UserType.User takes the RegisterUser path; every other type value falls through to
        // RegisterOperator.
        if (request.UserType == UserType.User)
        {
            user = User.RegisterUser(_userRepository, _passwordService, request.Email, request.Password, request.Name);
        }
        else
        {
            user = User.RegisterOperator(_userRepository, _passwordService, request.Email, request.Password, request.Name);
        }

        await _userRepository.AddAsync(user);
        await PublishDomainEventsAsync(user.GetDomainEvents());
        await PublishIntegrationEvent(user);
        return CommandResult.Create("", user.Id);
    }

    /// <summary>
    /// Checks the Type of the built user rather than the request, so an operator account produces
    /// no UserRegistered. The event carries the id, email and name as stored on the user.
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
