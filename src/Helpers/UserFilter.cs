/*
 * Optional filters for user search. Each Display attribute names a property on IdentityResource,
 * so labels are looked up in that resource type rather than taken from the member name.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Identity.Resources;

namespace SeldeLia.DevKit.Identity.Helpers
{
    public enum UserFilter
    {
        [Display(Name = "Banned", ResourceType = typeof(IdentityResource))]
        Banned,

        [Display(Name = "EnabledTwoFactor", ResourceType = typeof(IdentityResource))]
        EnabledTwoFactor,

        [Display(Name = "ConfirmedEmail", ResourceType = typeof(IdentityResource))]
        ConfirmedEmail,

        [Display(Name = "ConfirmedMobile", ResourceType = typeof(IdentityResource))]
        ConfirmedMobile,
    }
}
