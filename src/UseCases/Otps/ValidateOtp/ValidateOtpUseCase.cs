using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;

namespace SeldeLia.DevKit.Identity.UseCases.Otps.ValidateOtp;

/// <summary>
/// Use case to validate an OTP for a user.
/// </summary>
internal class ValidateOtpUseCase : BaseQueryHandler,
    IRequestHandler<ValidateOtpRequest, bool>
{
    private readonly IUserRepository _userRepository;
    private readonly IPasswordService _passwordService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ValidateOtpUseCase"/> class.
    /// </summary>
    /// <param name="userRepository">The user repository.</param>
    /// <param name="passwordService">The password service.</param>
    /// <param name="mapper">The AutoMapper instance.</param>
    /// <param name="logger">The logger instance.</param>
    public ValidateOtpUseCase(IUserRepository userRepository,
        IPasswordService passwordService,
        IMapper mapper,
        ILogger<ValidateOtpUseCase> logger) : base(mapper, logger)
    {
        _userRepository = userRepository;
        _passwordService = passwordService;
    }

    /// <summary>
    /// Handles the validate OTP request.
    /// </summary>
    /// <param name="request">The validate OTP request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>True if the OTP is valid.</returns>
    public async Task<bool> Handle(ValidateOtpRequest request, CancellationToken cancellationToken)
    {
        // A missing user is reported as an error rather than as a false result.
        var user = await _userRepository.GetByIdAsync(request.UserId);
        if (user is null)
        {
            throw AuthorizationExceptions.UserNotFound(request.UserId);
        }

        // The domain method is expected to throw when the code does not match, so reaching the
        // next line means the check passed and the result is always true.
        user.ValidateOtp(_passwordService, request.OtpId, request.Password);
        return true;
    }
}
