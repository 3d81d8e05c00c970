using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Operators;
using SeldeLia.DevKit.Identity.Helpers;
using SeldeLia.DevKit.Identity.Infrastructure;

namespace SeldeLia.DevKit.Identity.UseCases.Operators.SearchOperators;

/// <summary>
/// Use case to search for operators (staff).
/// </summary>
internal class SearchOperatorsUseCase : BaseQueryHandler, IRequestHandler<SearchOperatorsRequest, SearchOutputDto<GetOperatorDto>>
{
    private readonly IUserRepository _userRepository;
    private readonly IRoleAccessorService _roleAccessorService;
    private readonly IPermissionAccessorService _permissionAccessorService;
    private readonly IdentitySettings _identitySettings;

    /// <summary>
    /// Initializes a new instance of the <see cref="SearchOperatorsUseCase"/> class.
    /// </summary>
    /// <param name="userRepository">The user repository.</param>
    /// <param name="mapper">The AutoMapper instance.</param>
    /// <param name="logger">The logger instance.</param>
    /// <param name="roleAccessorService">The role accessor service.</param>
    /// <param name="permissionAccessorService">The permission accessor service.</param>
    /// <param name="identitySettings">The identity settings.</param>
    public SearchOperatorsUseCase(IUserRepository userRepository,
        IMapper mapper,
        ILogger<SearchOperatorsUseCase> logger,
        IRoleAccessorService roleAccessorService,
        IPermissionAccessorService permissionAccessorService,
        IdentitySettings identitySettings) : base(mapper, logger)
    {
        _userRepository = userRepository;
        _roleAccessorService = roleAccessorService;
        _permissionAccessorService = permissionAccessorService;
        _identitySettings = identitySettings;
    }

    /// <summary>
    /// Handles the search operators request.
    /// </summary>
    /// <param name="request">The search operators request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The search output with operators.</returns>
    public async Task<SearchOutputDto<GetOperatorDto>> Handle(SearchOperatorsRequest request, CancellationToken cancellationToken)
    {
        // The page and the total are read by two separate queries with the same filters, so the
        // total can differ from the page if data changes between them.
        var users = await _userRepository.SearchAsync(UserType.Operator, default, request.RoleName, request.Term,
            request.PageNumber, request.RecordsPerPage, request.SortOrder, request.FromDateTime, request.ToDateTime);
        var totalRecords = await _userRepository.CountAsync(UserType.Operator, default, request.RoleName,
            request.Term, request.FromDateTime, request.ToDateTime);
        // The total counts all matching operators, not only the mapped page.
        var operatorsDto = _mapper.Map<IEnumerable<GetOperatorDto>>(users);
        foreach (var user in operatorsDto)
        {
            // The configured administrator is found by e-mail and always gets every role and every
            // permission, whatever roles are stored for it.
            if (user.Email == _identitySettings.AdminUser.Email)
            {
                user.Roles = await _roleAccessorService.GetAllRolesName();
                user.Permissions = await _permissionAccessorService.GetAllPermissionsName();
            }
            else
            {
                // Other operators get the permissions derived from their stored roles.
                user.Permissions = await _roleAccessorService.GetRolePermissions(user.Roles);
            }
        }
        return new SearchOutputDto<GetOperatorDto>
        {
            TotalRecords = totalRecords,
            Items = operatorsDto
        };
    }
}
