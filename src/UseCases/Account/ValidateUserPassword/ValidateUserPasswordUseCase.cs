/*
 * Checks an email and password pair without changing anything. The account is loaded by email, and
 * User.ValidatePassword tests the password with the password service.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using System.Threading;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Identity.UseCases.Account.ValidateUserPassword;

internal class ValidateUserPasswordUseCase : BaseQueryHandler,
    IRequestHandler<ValidateUserPasswordRequest, bool>
{
    private readonly IUserRepository _userRepository;
    private readonly IPasswordService _passwordService;

    public ValidateUserPasswordUseCase(
        IUserRepository userRepository,
        IPasswordService passwordService,
        IMapper mapper,
        ILogger<ValidateUserPasswordUseCase> logger)
        : base(mapper, logger)
    {
        _userRepository = userRepository;
        _passwordService = passwordService;
    }

    public async Task<bool> Handle(ValidateUserPasswordRequest request, CancellationToken cancellationToken)
    {
        var user = await _userRepository.GetByEmailAsync(request.Email);

        // An unknown email throws UserNotFound rather than returning false.
        if (user is null)
            throw AuthorizationExceptions.UserNotFound(request.Email);

        user.ValidatePassword(_passwordService, request.Password);

        // The handler only ever returns true, so any failure has to surface as an exception,
        // either from the lookup check above or from ValidatePassword.
        return true;
    }
}
