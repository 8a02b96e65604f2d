using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using Narwhal.Fe.InfrastructureMvc.Business.Authentication;
using SERP.Framework.Cache;
using SERP.Identity.DB;

namespace Narwhal.Fe.InfrastructureMvc.Business.Tests;

/// <summary>
/// One in-memory SQLite database and one cache, shared by the contexts and repositories a test makes,
/// as a host shares them between its requests.
/// </summary>
public sealed class TestDatabase : IDisposable
{
    private readonly SqliteConnection _connection = new("DataSource=:memory:");

    public TestDatabase()
    {
        _connection.Open();
        NewContext().Database.EnsureCreated();
    }

    public ICacheService Cache { get; } = new MemoryCacheService(new MemoryCache(new MemoryCacheOptions()));

    public UsersManagementDataContext NewContext() =>
        new(new DbContextOptionsBuilder<UsersManagementDataContext>().UseSqlite(_connection).Options);

    public AdminUserRepository NewRepository() => new(NewContext(), Cache, NullLogger<AdminUserRepository>.Instance);

    public void Seed(params object[] rows)
    {
        using var context = NewContext();
        context.AddRange(rows);
        context.SaveChanges();
    }

    public void Dispose() => _connection.Dispose();
}
