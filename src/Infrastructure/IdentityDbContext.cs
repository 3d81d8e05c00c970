/*
 * Gives the identity module its MongoDB context by passing the settings and the "CB_" argument to
 * the base MongoDbContext, and overrides CreateIndexes to build three ascending indexes on the
 * Users collection.
 */
using MongoDB.Driver;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Infrastructure.Database;

namespace SeldeLia.DevKit.Identity.Infrastructure;

internal class IdentityDbContext(MongoDbSettings mongoDbSettings)
    : MongoDbContext(mongoDbSettings, "CB_")
{
    public IMongoCollection<User> Users { get; private set; } = null!;
    
    protected override void CreateIndexes()
    {
        // The unique index makes the database reject a second user whose email is already stored.
        Users.Indexes.CreateOne(
            new CreateIndexModel<User>(
            Builders<User>
                .IndexKeys
                .Ascending(x => x.Email),
            new CreateIndexOptions
            {
                Name = "Email",
                Unique = true
            })
        );
        // This index is not unique, so several users may share a mobile number. It only speeds up
        // lookups by mobile.
        Users.Indexes.CreateOne(
            new CreateIndexModel<User>(
                Builders<User>
                .IndexKeys
                .Ascending(x => x.Mobile),
            new CreateIndexOptions
            {
                Name = "Mobile",
                Unique = false
            })
        );
        Users.Indexes.CreateOne(
            new CreateIndexModel<User>(
            Builders<User>
                .IndexKeys
                .Ascending(x => x.Roles),
            new CreateIndexOptions
            {
                Name = "Roles",
                Unique = false
            })
        );
    }
}
