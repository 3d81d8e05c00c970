/*
 * Input for changing a user's email; validation must pass before the value is used.
 */
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Identity.Resources;
using SeldeLia.DevKit.Core.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.Dtos.Users
{
    public class ChangeUserEmailDto
    {
        /// <summary>
        /// The Display key names the field in the resource-backed Required and Invalid error
        /// messages.
        /// </summary>
        [Display(Name = "User_Email", ResourceType = typeof(IdentityResource))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
        [ValidateEmail(ErrorMessageResourceName = "Invalid", ErrorMessageResourceType = typeof(CoreResource))]
        public string Email { get; set; }
    }
}
