/*
 * Input for renaming a user; the name is only checked for presence, with no format rule.
 */
using SeldeLia.DevKit.Identity.Resources;
using SeldeLia.DevKit.Core.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.Dtos.Users
{
    public class ChangeUserNameDto
    {
        [Display(Name = "Name", ResourceType = typeof(IdentityResource))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
        public string Name { get; set; }
    }
}
