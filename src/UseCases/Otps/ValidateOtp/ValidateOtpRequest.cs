using SeldeLia.DevKit.Application.Queries;
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using SeldeLia.DevKit.Core.Attributes;

namespace SeldeLia.DevKit.Identity.UseCases.Otps.ValidateOtp;

/// <summary>
/// Request to validate an OTP for a user.
/// </summary>
internal class ValidateOtpRequest : BaseQuery<bool>
{ 
    /// <summary>
    /// Initializes a new instance of the <see cref="ValidateOtpRequest"/> class.
    /// </summary>
    /// <param name="userId">The user's unique identifier.</param>
    /// <param name="otpId">The OTP's unique identifier.</param>
    /// <param name="password">The OTP password to validate.</param>
    /// <param name="options">Optional query options.</param>
    public ValidateOtpRequest(string userId,
        string otpId,
        string password,
        QueryOptions? options = default) : base(options)
    {
        // The values are stored as given; the Required attributes on the properties are what
        // reject missing values, not this constructor.
        UserId = userId;
        OtpId = otpId;
        // The password is kept in plain form only for the duration of the request; the property is
        // marked so it is left out of logs.
        Password = password;
    }

    /// <summary>
    /// Gets the user's unique identifier.
    /// </summary>
    [Required(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Required))]
    public string UserId { get; }

    /// <summary>
    /// Gets the OTP's unique identifier.
    /// </summary>
    [Required(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Required))]
    public string OtpId { get; }

    /// <summary>
    /// Gets the OTP password to validate.
    /// </summary>
    [Display(
        ResourceType = typeof(IdentityResource),
        Name = nameof(IdentityResource.Otp_Password))]
    [Required(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Required))]
    [DoNotLog]
    public string Password { get; }
}
