/*
 * Reset request that takes a single contact, required and checked by ValidateEmailOrMobile, so one
 * field accepts either an email address or a mobile number.
 */
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.Dtos.Account;

public class ResetUserPasswordDto
{
    [Display(Name = nameof(IdentityResource.Otp_Contact), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [ValidateEmailOrMobile(ErrorMessageResourceName = nameof(CoreResource.Invalid_Mobile_Or_Email), ErrorMessageResourceType = typeof(CoreResource))]
    public string Contact { get; set; }
}
