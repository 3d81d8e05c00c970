// Stand-in for the framework's Domain layer (Exceptions, Entities, ValueObjects, Services, Events),
// which no registry serves. Only the members the Identity module calls are here.
using MediatR;
using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Domain.Events;
using SeldeLia.DevKit.Domain.ValueObjects;

namespace SeldeLia.DevKit.Domain.Exceptions
{
    /// <summary>
    /// A broken domain rule. Its message is the key's text in the resource type, with the
    /// placeholders filled in.
    /// </summary>
    public class DomainException : Exception
    {
        public DomainException(string key, Type resourceType, List<MessagePlaceholder>? placeholders = null)
            : base(string.Format(ResourceText.Get(key, resourceType) ?? key,
                (placeholders ?? []).Select(p => (object)p.Text).ToArray()))
        {
        }
    }
}

namespace SeldeLia.DevKit.Domain.Events
{
    public interface IDomainEvent : INotification { }
}

namespace SeldeLia.DevKit.Domain.ValueObjects
{
    public abstract record BaseValueObject
    {
        protected abstract void CheckPolicies();
    }

    /// <summary>
    /// A point in time, held in UTC.
    /// </summary>
    public record Timestamp : BaseValueObject
    {
        private Timestamp(DateTime dateTime)
        {
            DateTime = dateTime;
        }

        public DateTime DateTime { get; private set; }

        public static Timestamp Create(DateTime dateTime) => new(dateTime.ToUniversalTime());
        public static Timestamp CreateUtcNow() => new(DateTime.UtcNow);

        /// <summary>
        /// The same instant with its time given in the machine's zone.
        /// </summary>
        public Timestamp ToLocalTime() => this with { DateTime = DateTime.ToLocalTime() };

        protected override void CheckPolicies() { }
    }
}

namespace SeldeLia.DevKit.Domain.Entities
{
    public abstract class Entity
    {
        protected Entity()
        {
            Id = Guid.NewGuid().ToString("N");
            CreationTime = Timestamp.CreateUtcNow();
        }

        public string Id { get; private set; }
        public Timestamp CreationTime { get; private set; }
    }

    /// <summary>
    /// An entity stored as one document, with a version for optimistic updates and the domain
    /// events raised since it was loaded, which are not stored.
    /// </summary>
    public abstract class AggregateRoot : Entity
    {
        private List<IDomainEvent>? _domainEvents;

        public int Version { get; internal set; }

        protected void AddDomainEvent(IDomainEvent domainEvent) => (_domainEvents ??= []).Add(domainEvent);

        public IReadOnlyList<IDomainEvent> GetDomainEvents() => _domainEvents?.ToList() ?? [];
    }
}

namespace SeldeLia.DevKit.Domain.Services
{
    public interface IBaseAggregateRepository<T> where T : Entities.AggregateRoot
    {
        Task<T> GetByIdAsync(string id);
        void Add(T entity);
        Task AddAsync(T entity);

        /// <summary>
        /// Replaces the stored entity only while its version is still oldVersion, and raises the
        /// version; a stale version throws.
        /// </summary>
        Task ConcurrencySafeUpdateAsync(T entity, int oldVersion);
        Task UpdateManyAsync(IEnumerable<T> entities);
    }
}
