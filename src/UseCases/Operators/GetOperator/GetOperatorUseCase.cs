using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Operators;
using SeldeLia.DevKit.Identity.Exceptions;
using SeldeLia.DevKit.Identity.Infrastructure;

namespace SeldeLia.DevKit.Identity.UseCases.Operators.GetOperator;

/// <summary>
/// Use case to retrieve an operator (staff) by its unique identifier.
/// </summary>
internal class GetOperatorUseCase : BaseQueryHandler, IRequestHandler<GetOperatorRequest, GetOperatorDto>
{
    private readonly IUserRepository _userRepository;
    private readonly IRoleAccessorService _roleAccessorService;
    private readonly IPermissionAccessorService _permissionAccessorService;
    private readonly IdentitySettings _identitySettings;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetOperatorUseCase"/> class.
    /// </summary>
    /// <param name="mapper">The AutoMapper instance.</param>
    /// <param name="userRepository">The user repository.</param>
    /// <param name="logger">The logger instance.</param>
    /// <param name="roleAccessorService">The role accessor service.</param>
    /// <param name="permissionAccessorService">The permission accessor service.</param>
    /// <param name="identitySettings">The identity settings.</param>
    public GetOperatorUseCase(IMapper mapper,
        IUserRepository userRepository,
        ILogger<GetOperatorUseCase> logger,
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
    /// Handles the get operator request.
    /// </summary>
    /// <param name="request">The get operator request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The operator data transfer object.</returns>
    public async Task<GetOperatorDto> Handle(GetOperatorRequest request, CancellationToken cancellationToken)
    {
        var user = await _userRepository.GetByIdAsync(request.Id);
        // A user that exists but is not an operator is reported the same way as a missing one, so
        // this request never returns non-operator accounts.
        if (user is null || user.Type != UserType.Operator)
        {
            throw AuthorizationExceptions.OperatorNotFound(request.Id);
        }

        var operatorDto = _mapper.Map<GetOperatorDto>(user);
        // The administrator, matched by the configured e-mail, is shown every role and permission
        // regardless of the roles saved on the account.
        if (user.Email == _identitySettings.AdminUser.Email)
        {
            operatorDto.Roles = await _roleAccessorService.GetAllRolesName();
            operatorDto.Permissions = await _permissionAccessorService.GetAllPermissionsName();
        }
        else
        {
            // Permissions come from the roles saved on the user, not from the mapped result.
            operatorDto.Permissions = await _roleAccessorService.GetRolePermissions(user.Roles);
        }

        return operatorDto;
    }
}
