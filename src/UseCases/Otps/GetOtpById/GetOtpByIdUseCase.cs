using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Otps;
using SeldeLia.DevKit.Identity.Exceptions;

namespace SeldeLia.DevKit.Identity.UseCases.Otps.GetOtpById;

/// <summary>
/// Use case to get an OTP by its unique identifier.
/// </summary>
internal class GetOtpByIdUseCase : BaseQueryHandler, IRequestHandler<GetOtpByIdRequest, GetOtpDto>
{
    private readonly IUserRepository _userRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetOtpByIdUseCase"/> class.
    /// </summary>
    /// <param name="mapper">The AutoMapper instance.</param>
    /// <param name="userRepository">The user repository.</param>
    /// <param name="logger">The logger instance.</param>
    public GetOtpByIdUseCase(IMapper mapper,
        IUserRepository userRepository,
        ILogger<GetOtpByIdUseCase> logger) : base(mapper, logger)
    {
        _userRepository = userRepository;
    }

    /// <summary>
    /// Handles the get OTP by id request.
    /// </summary>
    /// <param name="request">The get OTP by id request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The OTP data transfer object.</returns>
    public async Task<GetOtpDto> Handle(GetOtpByIdRequest request,
        CancellationToken cancellationToken)
    {
        // The user is looked up by the code's identifier, so a missing user here means the code
        // itself does not exist.
        var user = await _userRepository.GetByOtpIdAsync(request.OtpId);
        if (user is null)
        {
            throw AuthorizationExceptions.OtpNotFound(request.OtpId);
        }

        var otp = user.GetOtpById(request.OtpId);
        var otpDto = _mapper.Map<GetOtpDto>(otp);
        // The owner's identifier is set after mapping because the code object alone does not carry
        // it into the result.
        otpDto.UserId = user.Id;
        return otpDto;
    }
}
