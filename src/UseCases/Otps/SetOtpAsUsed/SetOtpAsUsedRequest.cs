using SeldeLia.DevKit.Application.Commands;

namespace SeldeLia.DevKit.Identity.UseCases.Otps.SetOtpAsUsed;

/// <summary>
/// Request to mark an OTP as used for a user.
/// </summary>
internal class SetOtpAsUsedRequest : BaseCommand
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SetOtpAsUsedRequest"/> class.
    /// </summary>
    /// <param name="userId">The user's unique identifier.</param>
    /// <param name="otpId">The OTP's unique identifier.</param>
    public SetOtpAsUsedRequest(string userId, string otpId)
    {
        // Neither value is checked here; a missing user is caught by the handler.
        UserId = userId;
        OtpId = otpId;
    }

    /// <summary>
    /// Gets the user's unique identifier.
    /// </summary>
    public string UserId { get; }

    /// <summary>
    /// Gets the OTP's unique identifier.
    /// </summary>
    public string OtpId { get; }
}
