using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Identity.Dtos.Otps;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Identity.UseCases.Otps.GetOtpById;

/// <summary>
/// Request to get an OTP by its unique identifier.
/// </summary>
internal class GetOtpByIdRequest : BaseQuery<GetOtpDto>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GetOtpByIdRequest"/> class.
    /// </summary>
    /// <param name="otpId">The OTP's unique identifier.</param>
    /// <param name="options">Optional query options.</param>
    public GetOtpByIdRequest(string otpId, QueryOptions? options = default) : base(options)
    {
        // Only the code's identifier is needed; the owning user is found from it.
        OtpId = otpId;
    }

    /// <summary>
    /// Gets the OTP's unique identifier.
    /// </summary>
    public string OtpId { get; }
} 
