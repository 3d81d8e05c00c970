/*
 * Adds a RoleName to the inherited search input.
 */
using SeldeLia.DevKit.Contracts.Dtos;

namespace SeldeLia.DevKit.Identity.Dtos.Operators;

public class SearchOperatorsInputDto : SearchInputDto
{
    public string RoleName { get; set; }
}
