// Stand-in for the framework's Contracts (Dtos, Dtos.Settings, Models, Services, IntegrationEvents):
// the types modules share, which no registry serves. Only the members the Identity module uses.
using MediatR;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Contracts.Dtos
{
    public class GetEntityDto
    {
        public string Id { get; set; } = string.Empty;
    }

    public class GetUserContractDto : GetEntityDto
    {
        public string? Name { get; set; }
        public string? Email { get; set; }
        public string? Mobile { get; set; }
    }

    public class TimestampDto
    {
        public DateTime DateTime { get; set; }
    }

    public class SearchInputDto
    {
        public string Term { get; set; } = string.Empty;
        public int PageNumber { get; set; } = 1;
        public int RecordsPerPage { get; set; } = 20;
        public SortOrder SortOrder { get; set; }
        public DateTime? FromDateTime { get; set; }
        public DateTime? ToDateTime { get; set; }
    }

    public class SearchOutputDto<T>
    {
        public long TotalRecords { get; set; }
        public IEnumerable<T> Items { get; set; } = [];
    }

    public class GetRoleDto
    {
        public string SystemName { get; set; } = string.Empty;
        public List<string> Permissions { get; set; } = [];
    }
}

namespace SeldeLia.DevKit.Contracts.Dtos.Settings
{
    public class GetSettingsDto
    {
        public GetIdentitySettingDto Identity { get; set; } = new();
        public GetEmailSettingDto Email { get; set; } = new();
        public GetSmsSettingDto Sms { get; set; } = new();
    }

    public class GetIdentitySettingDto
    {
        public bool SendWelcomeEmailOnRegister { get; set; }
        public bool ForceEmailConfirmationOnRegister { get; set; }
        public bool EnableTwoFactor { get; set; }
        public bool EnableRegister { get; set; }
    }

    public class GetEmailSettingDto
    {
        public string WelcomeSubject { get; set; } = string.Empty;
        public string WelcomeTemplate { get; set; } = string.Empty;
        public string ResetPasswordSubject { get; set; } = string.Empty;
        public string ResetPasswordTemplate { get; set; } = string.Empty;
        public string EmailConfirmationSubject { get; set; } = string.Empty;
        public string EmailConfirmationTemplate { get; set; } = string.Empty;
        public string TwoFactorSubject { get; set; } = string.Empty;
        public string TwoFactorTemplate { get; set; } = string.Empty;
    }

    public class GetSmsSettingDto
    {
        public string ResetPasswordTemplate { get; set; } = string.Empty;
        public string MobileConfirmationTemplate { get; set; } = string.Empty;
        public string TwoFactorTemplate { get; set; } = string.Empty;
    }
}

namespace SeldeLia.DevKit.Contracts.Models
{
    public class ApplicationSettings
    {
        public ApplicationDefaultSettings Default { get; set; } = new();
    }

    public class ApplicationDefaultSettings
    {
        public string Name { get; set; } = string.Empty;
    }
}

namespace SeldeLia.DevKit.Contracts.IntegrationEvents
{
    public record UserRegistered(string UserId, string Email, string Name) : INotification;

    public record RoleNameChanged(string OldName, string NewName) : INotification;
}

namespace SeldeLia.DevKit.Contracts.Services
{
    /// <summary>
    /// What the Identity module offers other modules.
    /// </summary>
    public interface IUserAccessorService
    {
        Task<GetUserContractDto?> GetUserById(string userId);
        Task<Result<CommandResult>> RegisterUser(string name, string email, string password);
        Task<string> GetEmailByUserId(string userId);
        Task<string> GetEmailByUserIdIfExists(string userId);
        Task<string> GetUserIdByEmail(string email);
        Task<string> GetUserIdByEmailIfExists(string email);
        Task<long> OperatorsCountByRole(string roleName);
    }

    public interface IRoleAccessorService
    {
        Task<IEnumerable<GetRoleDto>> GetRoles();
        Task<IEnumerable<string>> GetAllRolesName();
        Task<IEnumerable<string>> GetRolePermissions(IEnumerable<string> roleNames);
    }

    public interface IPermissionAccessorService
    {
        Task<IEnumerable<string>> GetAllPermissionsName();
    }

    public interface IOrderAccessorService
    {
        Task<long> PaidOrdersCountByUserId(string userId);
    }

    public interface ISubscriptionAccessorService
    {
        Task<bool> UserHasAnyActiveSubscription(string userId);
    }
}
