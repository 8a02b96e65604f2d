/*
 * Tests two user services against a TestDatabase built fresh per test. The first checks that
 * username lookup stays within the requested application even when another application has the
 * same name; the second checks which applications super users and ordinary users get.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Narwhal.Fe.InfrastructureMvc.Business.Authentication;
using SERP.ApplicationMng.Business;
using SERP.ApplicationMng.Entities;
using SERP.Framework.Business;
using SERP.Identity.Business.Services;
using SERP.Identity.DB.Entities;
using Xunit;

namespace Narwhal.Fe.InfrastructureMvc.Business.Tests;

public class UserServiceTests
{
    /// <summary>
    /// These random identifiers are shared by both tests, but each test builds its own database, so
    /// seeded rows don't carry over.
    /// </summary>
    private static readonly Guid AppA = Guid.NewGuid(), AppB = Guid.NewGuid();

    [Fact]
    public async Task FindByUsernameAsync_MatchesOnlyTheRequestedApplication()
    {
        using var db = new TestDatabase();
        var alice = new IdmUser { Id = Guid.NewGuid(), ApplicationId = AppA, UserName = "alice" };
        // The second alice belongs to AppB, so a lookup that ignored the application would find
        // two matches; bob exists only in AppB.
        db.Seed(alice, new IdmUser { Id = Guid.NewGuid(), ApplicationId = AppB, UserName = "alice" },
            new IdmUser { Id = Guid.NewGuid(), ApplicationId = AppB, UserName = "bob" });
        var service = new AdminUserService(db.NewRepository(), null, null, null, null, [], [], [],
            new ConfigurationBuilder().Build(), NullLogger<UserService>.Instance);

        Assert.Equal(alice.Id, (await service.FindByUsernameAsync(AppA, "alice")).Id);
        // bob is absent from AppA, so the lookup yields null.
        Assert.Null(await service.FindByUsernameAsync(AppA, "bob"));
    }

    [Fact]
    public async Task GetApplicationByUserAsync_GivesSuperUsersEveryApplication()
    {
        using var db = new TestDatabase();
        var appC = Guid.NewGuid();
        var user = Guid.NewGuid();
        // The user is linked only to AppB.
        db.Seed(new IdmUserApplication { UserId = user, AppId = AppB });
        var applications = new InMemoryApplicationRepository([new() { Id = AppA, Name = "A" }, new() { Id = AppB, Name = "B" }, new() { Id = appC, Name = "C" }]);
        var service = new AdminUserAppService(db.NewContext(), applications, db.NewRepository(), [], []);

        var all = await service.GetApplicationByUserAsync(AppA, new RequestUser { UserId = user, IsSuperUser = true });
        var linked = await service.GetApplicationByUserAsync(AppA, new RequestUser { UserId = user });

        Assert.Equal(["A", "B", "C"], all.Select(x => x.Name));
        // Without the super-user flag the test expects AppA, the requested application, followed
        // by the linked AppB, with appC left out.
        Assert.Equal(["A", "B"], linked.Select(x => x.Name));
    }
}
