// Stand-in for the framework's Infrastructure layer (Database, Mapping, the licence validator),
// which no registry serves. Only the members the Identity module calls are here.
using System.Reflection;
using System.Runtime.CompilerServices;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Driver;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Domain.Entities;
using SeldeLia.DevKit.Domain.Services;
using SeldeLia.DevKit.Domain.ValueObjects;

namespace SeldeLia.DevKit.Infrastructure.Database
{
    public class MongoDbSettings
    {
        public string ConnectionString { get; set; } = string.Empty;
        public string DatabaseName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Connects to the database, gives each IMongoCollection property of the derived context the
    /// collection named prefix + property name, then lets it create its indexes.
    /// </summary>
    public abstract class MongoDbContext
    {
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, bool> _indexedDatabases = new();

        static MongoDbContext()
        {
            // Domain types keep their setters private and some have no parameterless constructor:
            // their objects are created empty and the stored members set through those setters.
            var pack = new ConventionPack { new UninitializedCreatorConvention() };
            ConventionRegistry.Register("DomainTypes", pack, type => !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) is null);
        }

        protected MongoDbContext(MongoDbSettings settings, string prefix)
        {
            Database = new MongoClient(settings.ConnectionString).GetDatabase(settings.DatabaseName);

            foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!property.PropertyType.IsGenericType || property.PropertyType.GetGenericTypeDefinition() != typeof(IMongoCollection<>))
                    continue;

                var getCollection = typeof(IMongoDatabase).GetMethod(nameof(IMongoDatabase.GetCollection))!
                    .MakeGenericMethod(property.PropertyType.GetGenericArguments()[0]);
                property.SetValue(this, getCollection.Invoke(Database, [prefix + property.Name, null]));
            }

            // A context is made for each scope; its indexes are created once per database.
            if (_indexedDatabases.TryAdd($"{GetType().FullName}|{settings.ConnectionString}|{settings.DatabaseName}", true))
                CreateIndexes();
        }

        protected IMongoDatabase Database { get; }

        protected abstract void CreateIndexes();

        private class UninitializedCreatorConvention : ConventionBase, IClassMapConvention
        {
            public void Apply(BsonClassMap classMap)
            {
                var type = classMap.ClassType;
                classMap.SetCreator(() => RuntimeHelpers.GetUninitializedObject(type));
            }
        }
    }

    public class MongoDbBaseAggregateRepository<T> : IBaseAggregateRepository<T> where T : AggregateRoot
    {
        private readonly IMongoCollection<T> _collection;

        public MongoDbBaseAggregateRepository(IMongoCollection<T> collection)
        {
            _collection = collection;
        }

        public async Task<T> GetByIdAsync(string id)
        {
            return await _collection.Find(e => e.Id == id).FirstOrDefaultAsync();
        }

        public void Add(T entity)
        {
            _collection.InsertOne(entity);
        }

        public async Task AddAsync(T entity)
        {
            await _collection.InsertOneAsync(entity);
        }

        public async Task ConcurrencySafeUpdateAsync(T entity, int oldVersion)
        {
            entity.Version = oldVersion + 1;
            var result = await _collection.ReplaceOneAsync(e => e.Id == entity.Id && e.Version == oldVersion, entity);
            if (result.MatchedCount == 0)
            {
                entity.Version = oldVersion;
                throw new InvalidOperationException($"{typeof(T).Name} '{entity.Id}' was changed by another request since version {oldVersion} was read.");
            }
        }

        public async Task UpdateManyAsync(IEnumerable<T> entities)
        {
            var replacements = entities.Select(entity =>
            {
                entity.Version++;
                return new ReplaceOneModel<T>(Builders<T>.Filter.Eq(e => e.Id, entity.Id), entity);
            }).ToList();

            if (replacements.Count > 0)
            {
                await _collection.BulkWriteAsync(replacements);
            }
        }
    }
}

namespace SeldeLia.DevKit.Infrastructure.Mapping
{
    public static class MappingExtensions
    {
        /// <summary>
        /// AutoMapper with the profiles of T's assembly and the framework's own maps.
        /// </summary>
        public static IServiceCollection AddMappingProfileFromAssemblyContaining<T>(this IServiceCollection services) =>
            services.AddAutoMapper(configuration =>
            {
                configuration.AddMaps(typeof(T).Assembly);
                configuration.CreateMap<Timestamp, TimestampDto>();
            });
    }
}

namespace SeldeLia.DevKit.Infrastructure.Services.LicenseValidator
{
    /// <summary>
    /// Stand-in for the licence server's check. No licence can be had here, so it always refuses.
    /// </summary>
    public static class LicenseValidatorService
    {
        private static int _refusalsReported;

        public static bool ValidateLicense(IServiceCollection services, int licenseType, string moduleName)
        {
            if (Interlocked.Exchange(ref _refusalsReported, 1) == 0)
            {
                Console.WriteLine($"Licence check refused for module '{moduleName}': no licence is available.");
            }

            return false;
        }
    }
}
