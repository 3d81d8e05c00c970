using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Resources;

namespace SeldeLia.DevKit.Identity.UseCases.Otps.CreateOtp;

/// <summary>
/// Request for creating an OTP.
/// </summary>
internal class CreateOtpRequest : BaseCommand
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CreateOtpRequest"/> class.
    /// </summary>
    /// <param name="userId">The user's unique identifier.</param>
    /// <param name="contact">The contact information for the OTP.</param>
    /// <param name="type">The type of OTP.</param>
    public CreateOtpRequest(string userId, string contact, OtpType type)
    {
        // The Required attributes on these properties, not the constructor, reject missing values.
        UserId = userId;
        Contact = contact;
        // Type is an enum, so Required never fails for it; an unset value arrives as the enum's
        // default.
        Type = type;
    }

    /// <summary>
    /// Gets the user's unique identifier.
    /// </summary>
    [Required(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Required))]
    public string UserId { get; }

    /// <summary>
    /// Gets the type of OTP.
    /// </summary>
    [Required(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Required))]
    public OtpType Type { get; }

    /// <summary>
    /// Gets the contact information for the OTP.
    /// </summary>
    [Display(
        ResourceType = typeof(IdentityResource),
        Name = nameof(IdentityResource.Otp_Contact))]
    [Required(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Required))]
    public string Contact { get; }
}
