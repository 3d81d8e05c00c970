/*
 * Read model of an operator with contact details, account state, and role and permission names;
 * the constructor fills Account, Roles and Permissions with empty values so none starts null.
 */
using System.Collections.Generic;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Identity.Dtos.Account;

namespace SeldeLia.DevKit.Identity.Dtos.Operators;

public class GetOperatorDto : GetEntityDto
{
    public GetOperatorDto()
    {
        Account = new GetAccountDto();
        Roles = new List<string>();
        Permissions = new List<string>();
    }

    public string Name { get; set; }
    public string Email { get; set; }
    public string Mobile { get; set; }
    public GetAccountDto Account { get; set; }
    public IEnumerable<string> Roles { get; set; }
    public IEnumerable<string> Permissions { get; set; }
}
