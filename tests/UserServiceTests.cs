using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Narwhal.Fe.InfrastructureMvc.Business.Authentication;
using SERP.Identity.Business.Services;
using SERP.Identity.DB.Entities;
using Xunit;

namespace Narwhal.Fe.InfrastructureMvc.Business.Tests;

public class UserServiceTests
{
    private static readonly Guid AppA = Guid.NewGuid(), AppB = Guid.NewGuid();

    [Fact]
    public async Task FindByUsernameAsync_MatchesOnlyTheRequestedApplication()
    {
        using var db = new TestDatabase();
        var alice = new IdmUser { Id = Guid.NewGuid(), ApplicationId = AppA, UserName = "alice" };
        db.Seed(alice, new IdmUser { Id = Guid.NewGuid(), ApplicationId = AppB, UserName = "alice" },
            new IdmUser { Id = Guid.NewGuid(), ApplicationId = AppB, UserName = "bob" });
        var service = new AdminUserService(db.NewRepository(), null, null, null, null, [], [], [],
            new ConfigurationBuilder().Build(), NullLogger<UserService>.Instance);

        Assert.Equal(alice.Id, (await service.FindByUsernameAsync(AppA, "alice")).Id);
        Assert.Null(await service.FindByUsernameAsync(AppA, "bob"));
    }
}
