/*
 * Carries a password change request: a user id plus the old and new passwords, both required with
 * localized messages and marked DoNotLog.
 */
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.Dtos.Account;

public class ChangeUserPasswordDto
{
    /// <summary>
    /// Has no validation attributes, so a missing id passes model validation.
    /// </summary>
    public string UserId { get; set; }

    [Display(Name = nameof(IdentityResource.User_OldPassword), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [DoNotLog]
    public string OldPassword { get; set; }

    [Display(Name = nameof(IdentityResource.User_NewPassword), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [DoNotLog]
    public string NewPassword { get; set; }
}
