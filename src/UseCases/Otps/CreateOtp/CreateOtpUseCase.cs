using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using SeldeLia.DevKit.Identity.Resources;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Extensions;

namespace SeldeLia.DevKit.Identity.UseCases.Otps.CreateOtp;

/// <summary>
/// Use case for creating an OTP.
/// </summary>
internal class CreateOtpUseCase : BaseCommandHandler,
    IRequestHandler<CreateOtpRequest, CommandResult>
{
    private readonly IUserRepository _userRepository;
    private readonly IPasswordService _passwordService;

    /// <summary>
    /// Initializes a new instance of the <see cref="CreateOtpUseCase"/> class.
    /// </summary>
    /// <param name="userRepository">The user repository.</param>
    /// <param name="requestDispatcher">The request dispatcher.</param>
    /// <param name="passwordService">The password service.</param>
    /// <param name="logger">The logger instance.</param>
    public CreateOtpUseCase(IUserRepository userRepository,
        IRequestDispatcher requestDispatcher,
        IPasswordService passwordService,
        ILogger<CreateOtpUseCase> logger) : base(requestDispatcher, logger)
    {
        _userRepository = userRepository;
        _passwordService = passwordService;
    }

    /// <summary>
    /// Handles the create OTP request.
    /// </summary>
    /// <param name="request">The create OTP request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The command result.</returns>
    public async Task<CommandResult> Handle(CreateOtpRequest request, CancellationToken cancellationToken)
    {
        var user = await _userRepository.GetByIdAsync(request.UserId);
        if (user is null)
        {
            throw AuthorizationExceptions.UserNotFound(request.UserId);
        }

        var lastUserVersion = user.Version;
        // The password is four random digits generated here, and only its protected form is kept
        // by the domain through the password service.
        var password = RandomDataGenerator.GetRandomNumber(4);
        var createdOtp = user.CreateOtp(_passwordService, password, request.Contact, request.Type);
        // The user is marked as waiting for code verification in the same save that stores the new
        // code.
        user.SetTwoFactorState(TwoFactorState.CodeVerificationPending);
        await _userRepository.ConcurrencySafeUpdateAsync(user, lastUserVersion);
        await PublishDomainEventsAsync(user.GetDomainEvents());
        // The result carries the new code's identifier, not the user's, so callers can later
        // validate or consume that specific code.
        return CommandResult.Create(string.Empty, createdOtp!.Id);
    }
}
