// Stand-in for the framework's Application layer (Srvices, Commands, Queries, Extensions), which no
// registry serves. Only the members the Identity module calls are here.
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using AutoMapper;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Dtos.Settings;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Domain.Events;
using SeldeLia.DevKit.Domain.Exceptions;

namespace SeldeLia.DevKit.Application.Srvices
{
    public interface IRequestDispatcher
    {
        Task<Result<CommandResult>> SendCommand(BaseCommand command);
        Task<Result<T>> SendQuery<T>(BaseQuery<T> query);
        Task Publish(INotification notification);
    }

    /// <summary>
    /// Validates a request's data annotations, then sends it through MediatR. Validation errors and
    /// a DomainException become a failed Result; any other exception is thrown on.
    /// </summary>
    public class RequestDispatcher : IRequestDispatcher
    {
        private readonly IMediator _mediator;

        public RequestDispatcher(IMediator mediator)
        {
            _mediator = mediator;
        }

        public Task<Result<CommandResult>> SendCommand(BaseCommand command) => Send(command, () => _mediator.Send(command));

        public Task<Result<T>> SendQuery<T>(BaseQuery<T> query) => Send(query, () => _mediator.Send(query));

        public Task Publish(INotification notification) => _mediator.Publish(notification);

        private static async Task<Result<T>> Send<T>(object request, Func<Task<T>> send)
        {
            var validationResults = new List<ValidationResult>();
            if (!Validator.TryValidateObject(request, new ValidationContext(request), validationResults, validateAllProperties: true))
            {
                return Result.Failure<T>(validationResults.Select(r => r.ErrorMessage ?? string.Empty));
            }

            try
            {
                return Result.Success(await send());
            }
            catch (DomainException exception)
            {
                return Result.Failure<T>(exception.Message);
            }
        }
    }

    public abstract class ApplicationService
    {
        protected readonly IRequestDispatcher _requestDispatcher;

        protected ApplicationService(IRequestDispatcher requestDispatcher)
        {
            _requestDispatcher = requestDispatcher;
        }
    }

    /// <summary>
    /// The signed-in user. A web host takes it from the request; here the host sets it.
    /// </summary>
    public interface ICurrentUser
    {
        string GetUserId();
    }

    public class CurrentUser : ICurrentUser
    {
        public string UserId { get; set; } = string.Empty;

        public string GetUserId() => UserId;
    }

    public interface ISettingAccessorService
    {
        GetSettingsDto Settings { get; }
    }

    public interface IEmailService
    {
        Task Send(string to, string subject, string body, bool isBodyHtml);
    }

    public interface ISmsService
    {
        Task Send(string mobile, string message);
    }

    public interface IEncryptionService
    {
        string CreateSalt(int size);
        string CreateHash(string password, string salt);
    }
}

namespace SeldeLia.DevKit.Application.Commands
{
    using SeldeLia.DevKit.Application.Srvices;

    public abstract class BaseCommand : IRequest<CommandResult> { }

    public abstract class BaseCommandHandler
    {
        private readonly IRequestDispatcher _requestDispatcher;
        protected readonly ILogger _logger;

        protected BaseCommandHandler(IRequestDispatcher requestDispatcher, ILogger logger)
        {
            _requestDispatcher = requestDispatcher;
            _logger = logger;
        }

        protected async Task PublishDomainEventsAsync(IEnumerable<IDomainEvent> domainEvents)
        {
            foreach (var domainEvent in domainEvents)
            {
                await _requestDispatcher.Publish(domainEvent);
            }
        }

        protected Task PublishIntegrationEventAsync(INotification integrationEvent) => _requestDispatcher.Publish(integrationEvent);
    }
}

namespace SeldeLia.DevKit.Application.Queries
{
    public abstract class BaseQuery<T> : IRequest<T>
    {
        protected BaseQuery(QueryOptions? options)
        {
            Options = options;
        }

        public QueryOptions? Options { get; }
    }

    public abstract class BaseQueryHandler
    {
        protected readonly IMapper _mapper;
        protected readonly ILogger _logger;

        protected BaseQueryHandler(IMapper mapper, ILogger logger)
        {
            _mapper = mapper;
            _logger = logger;
        }
    }
}

namespace SeldeLia.DevKit.Application.Extensions
{
    /// <summary>
    /// A module the host has registered.
    /// </summary>
    public record RegisteredModule(Assembly Assembly);

    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the MediatR request and notification handlers of the type's assembly.
        /// </summary>
        public static IServiceCollection RegisterHandlers(this IServiceCollection services, Type type) =>
            services.AddMediatR(configuration => configuration.RegisterServicesFromAssembly(type.Assembly));

        public static IServiceCollection RegisterBaseModule(this IServiceCollection services, Assembly assembly) =>
            services.AddSingleton(new RegisteredModule(assembly));
    }
}
