// Stand-ins for what other modules and outside services give the Identity module: settings, mail
// and SMS gateways, hashing, roles and permissions, orders and subscriptions, and the one call that
// registers them all for a host. None of these is served by a registry.
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Dtos.Settings;
using SeldeLia.DevKit.Contracts.Models;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Infrastructure.Database;

namespace SeldeLia.DevKit.Infrastructure.Services
{
    /// <summary>
    /// The settings module's stand-in: settings bound from the "Settings" section.
    /// </summary>
    public class SettingAccessorService : ISettingAccessorService
    {
        public SettingAccessorService(IConfiguration configuration)
        {
            Settings = configuration.GetSection("Settings").Get<GetSettingsDto>() ?? new GetSettingsDto();
        }

        public GetSettingsDto Settings { get; }
    }

    public record SentEmail(string To, string Subject, string Body, bool IsBodyHtml);

    public record SentSms(string Mobile, string Message);

    /// <summary>
    /// The mail gateway's stand-in: keeps every message, in order, and logs it.
    /// </summary>
    public class EmailService(ILogger<EmailService> logger) : IEmailService
    {
        private readonly List<SentEmail> _sent = [];

        public IReadOnlyList<SentEmail> Sent { get { lock (_sent) return _sent.ToList(); } }

        public Task Send(string to, string subject, string body, bool isBodyHtml)
        {
            lock (_sent) _sent.Add(new SentEmail(to, subject, body, isBodyHtml));
            logger.LogInformation("E-mail to {To}: {Subject}", to, subject);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The SMS gateway's stand-in: keeps every message, in order, and logs it.
    /// </summary>
    public class SmsService(ILogger<SmsService> logger) : ISmsService
    {
        private readonly List<SentSms> _sent = [];

        public IReadOnlyList<SentSms> Sent { get { lock (_sent) return _sent.ToList(); } }

        public Task Send(string mobile, string message)
        {
            lock (_sent) _sent.Add(new SentSms(mobile, message));
            logger.LogInformation("SMS to {Mobile}", mobile);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Salted PBKDF2-SHA256 hashing, Base64 encoded.
    /// </summary>
    public class EncryptionService : IEncryptionService
    {
        private const int ITERATIONS = 10_000;
        private const int HASH_SIZE = 32;

        public string CreateSalt(int size) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(size));

        public string CreateHash(string password, string salt) =>
            Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes(salt), ITERATIONS, HashAlgorithmName.SHA256, HASH_SIZE));
    }

    /// <summary>
    /// The authorization module's stand-in: roles and their permissions from "Authorization:Roles".
    /// </summary>
    public class RoleAccessorService : IRoleAccessorService, IPermissionAccessorService
    {
        private readonly List<GetRoleDto> _roles;

        public RoleAccessorService(IConfiguration configuration)
        {
            _roles = configuration.GetSection("Authorization:Roles").Get<List<GetRoleDto>>() ?? [];
        }

        public Task<IEnumerable<GetRoleDto>> GetRoles() => Task.FromResult<IEnumerable<GetRoleDto>>(_roles);

        public Task<IEnumerable<string>> GetAllRolesName() => Task.FromResult(_roles.Select(r => r.SystemName));

        public Task<IEnumerable<string>> GetRolePermissions(IEnumerable<string> roleNames) =>
            Task.FromResult(_roles.Where(r => roleNames.Contains(r.SystemName)).SelectMany(r => r.Permissions).Distinct());

        public Task<IEnumerable<string>> GetAllPermissionsName() => Task.FromResult(_roles.SelectMany(r => r.Permissions).Distinct());
    }

    public record Order(string UserId, bool IsPaid);

    /// <summary>
    /// The orders module's stand-in: answers from the orders put into it.
    /// </summary>
    public class OrderAccessorService : IOrderAccessorService
    {
        public List<Order> Orders { get; } = [];

        public Task<long> PaidOrdersCountByUserId(string userId) =>
            Task.FromResult((long)Orders.Count(o => o.UserId == userId && o.IsPaid));
    }

    public record Subscription(string UserId, DateTime EndTime);

    /// <summary>
    /// The subscriptions module's stand-in: answers from the subscriptions put into it.
    /// </summary>
    public class SubscriptionAccessorService : ISubscriptionAccessorService
    {
        public List<Subscription> Subscriptions { get; } = [];

        public Task<bool> UserHasAnyActiveSubscription(string userId) =>
            Task.FromResult(Subscriptions.Any(s => s.UserId == userId && s.EndTime > DateTime.UtcNow));
    }

    public static class StandInRegistration
    {
        /// <summary>
        /// Registers, for a host, everything the framework and the other modules would give the
        /// Identity module: logging, localization, configuration, settings, the request dispatcher
        /// and the stand-ins above.
        /// </summary>
        public static IServiceCollection AddFrameworkStandIns(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddLogging();
            services.AddLocalization();
            services.AddSingleton(configuration);
            services.AddSingleton(configuration.GetSection("MongoDb").Get<MongoDbSettings>() ?? new MongoDbSettings());
            services.AddSingleton(configuration.GetSection("Application").Get<ApplicationSettings>() ?? new ApplicationSettings());
            services.AddScoped<IRequestDispatcher, RequestDispatcher>();
            services.AddShared<ICurrentUser, CurrentUser>();
            services.AddShared<ISettingAccessorService, SettingAccessorService>();
            services.AddShared<IEmailService, EmailService>();
            services.AddShared<ISmsService, SmsService>();
            services.AddSingleton<IEncryptionService, EncryptionService>();
            services.AddShared<IRoleAccessorService, RoleAccessorService>();
            services.AddShared<IPermissionAccessorService, RoleAccessorService>();
            services.AddShared<IOrderAccessorService, OrderAccessorService>();
            services.AddShared<ISubscriptionAccessorService, SubscriptionAccessorService>();
            return services;
        }

        /// <summary>
        /// One instance of the stand-in, resolved both as itself (for the host to read or fill)
        /// and as the service.
        /// </summary>
        private static void AddShared<TService, TStandIn>(this IServiceCollection services)
            where TService : class
            where TStandIn : class, TService
        {
            services.TryAddSingleton<TStandIn>();
            services.AddSingleton<TService>(provider => provider.GetRequiredService<TStandIn>());
        }
    }
}
