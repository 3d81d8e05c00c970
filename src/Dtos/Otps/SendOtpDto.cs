/*
 * Request to send an OTP to a user's contact; the contact must pass ValidateEmailOrMobile as an
 * email or mobile number.
 */
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.Dtos.Otps;

public class SendOtpDto
{
    /// <summary>
    /// Has no Display attribute, so validation messages use the property name.
    /// </summary>
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string UserId { get; set; }

    [Display(Name = nameof(IdentityResource.Otp_Contact), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [ValidateEmailOrMobile(ErrorMessageResourceName = nameof(CoreResource.Invalid_Mobile_Or_Email), ErrorMessageResourceType = typeof(CoreResource))]
    public string Contact { get; set; }

    /// <summary>
    /// Builds the DTO directly; no validation attributes run here, so callers get an unchecked
    /// instance.
    /// </summary>
    public static SendOtpDto Create(string userId, string contact)
    {
        return new SendOtpDto
        {
            UserId = userId,
            Contact = contact
        };
    }
}
