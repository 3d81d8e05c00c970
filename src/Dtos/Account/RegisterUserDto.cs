/*
 * Registration input of name, email and password, each required, with messages from CoreResource
 * and display names from IdentityResource.
 */
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.Dtos.Account;

public class RegisterUserDto
{
    [Display(Name = nameof(IdentityResource.Name), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string Name { get; set; }
    /// <summary>
    /// Must pass both Required and ValidateEmail; the ValidateEmail failure message comes from
    /// CoreResource.Invalid.
    /// </summary>
    [Display(Name = nameof(IdentityResource.User_Email), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [ValidateEmail(ErrorMessageResourceName = nameof(CoreResource.Invalid), ErrorMessageResourceType = typeof(CoreResource))]
    public string Email { get; set; }

    /// <summary>
    /// No length rule applies here; Account.CreateWithPassword is what throws below 8 characters.
    /// DataType only marks this as a password field for display.
    /// </summary>
    [Display(Name = nameof(IdentityResource.User_Password), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [DataType(DataType.Password)]
    [DoNotLog]
    public string Password { get; set; }
}
