/*
 * Input holding only the OTP code to verify, required and marked DoNotLog; it carries no contact
 * or user id.
 */
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.Dtos.Otps;

public class VerifyOtpDto
{
    [Display(Name = nameof(IdentityResource.Otp_Password), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [DoNotLog]
    public string Password { get; set; }
}
