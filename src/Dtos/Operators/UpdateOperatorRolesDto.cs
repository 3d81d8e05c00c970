/*
 * Carries the role names for an operator update.
 */
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.Dtos.Operators;

public class UpdateOperatorRolesDto
{
    public UpdateOperatorRolesDto()
    {
        Roles = new List<string>();
    }

    /// <summary>
    /// For a list, Required fails only on null, and the constructor creates an empty list, so an
    /// empty Roles passes validation.
    /// </summary>
    [Display(Name = nameof(IdentityResource.User_Roles), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public List<string> Roles { get; set; }
}
