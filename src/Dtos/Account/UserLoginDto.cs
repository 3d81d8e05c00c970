/*
 * Login input of email and password. Both are required, the email is also checked by
 * ValidateEmail, and the password is marked DoNotLog.
 */
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.Dtos.Account;

public class UserLoginDto
{
    [Display(Name = nameof(IdentityResource.User_Email), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [ValidateEmail(ErrorMessageResourceName = nameof(CoreResource.Invalid), ErrorMessageResourceType = typeof(CoreResource))]
    public string Email { get; set; }

    /// <summary>
    /// Only presence is validated; there is no length rule on login input.
    /// </summary>
    [Display(Name = nameof(IdentityResource.User_Password), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [DataType(DataType.Password)]
    [DoNotLog]
    public string Password { get; set; }
}
