/*
 * Exercises the admin user repository against a fresh in-memory SQLite database per test, through
 * TestDatabase. Each test seeds rows, makes new repositories and checks what reads, pages, saves
 * and deletes return. Every repository from one TestDatabase shares its cache. A new repository
 * can therefore still read a stale user until the cache entry is invalidated or bypassed.
 */
using Microsoft.EntityFrameworkCore;
using SERP.Identity.DB.Entities;
using SERP.Identity.Entities.Enums;
using SERP.Identity.Models.UserModels;
using Xunit;

namespace Narwhal.Fe.InfrastructureMvc.Business.Tests;

public class UserRepositoryTests
{
    /// <summary>
    /// These ids are static, so all tests share them, while each test gets its own database.
    /// </summary>
    private static readonly Guid App = Guid.NewGuid(), OtherApp = Guid.NewGuid(), Actor = Guid.NewGuid();

    private static IdmUser User(string userName, Guid? applicationId = null) =>
        new() { Id = Guid.NewGuid(), ApplicationId = applicationId ?? App, UserName = userName, Name = userName };

    [Fact]
    public async Task ListAllAsync_ListsOwnedLinkedAndSuperUsers()
    {
        using var db = new TestDatabase();
        var linked = User("linked", OtherApp);
        var super = User("super", OtherApp);
        super.IsSuperUser = true;
        // "owned" belongs to App, and "linked" is tied to App through IdmUserApplication. "super"
        // is a super user of another app, and "stranger" has no tie, so only the first three are
        // expected.
        db.Seed(User("owned"), linked, super, User("stranger", OtherApp), new IdmUserApplication { UserId = linked.Id, AppId = App });

        var users = await db.NewRepository().ListAllAsync(App);

        Assert.Equal(["linked", "owned", "super"], users.Select(x => x.UserName).Order());
    }

    [Fact]
    public async Task ListAsync_AppliesEachFilter()
    {
        using var db = new TestDatabase();
        var three = User("three");
        three.Type = 3;
        three.Email = "Three@Example.com";
        three.IsActive = true;
        three.CreatedOnDate = new DateTime(2026, 1, 10, 15, 0, 0);
        var thirteen = User("thirteen");
        thirteen.Type = 13;
        thirteen.UserProfile = "likes chess";
        thirteen.IsActive = false;
        thirteen.CreatedOnDate = new DateTime(2026, 1, 20);
        var hidden = User("hidden");
        hidden.IsSuperUser = true;
        hidden.IsHidden = true;
        db.Seed(three, thirteen, hidden, User("plain"), User("other", OtherApp));
        var repository = db.NewRepository();

        async Task<IEnumerable<string>> Names(UserQueryModel q) => (await repository.ListAsync(App, q)).Select(x => x.UserName).Order();

        // With no filter, App's users are expected except the hidden super user, and OtherApp's
        // user is left out.
        Assert.Equal(["plain", "thirteen", "three"], await Names(new UserQueryModel()));
        // Only "three" has a requested type. "thirteen" (13) must not match 1 or 3, so types are
        // expected to compare as whole numbers.
        Assert.Equal(["three"], await Names(new UserQueryModel { UserTypes = [(UserType)1, (UserType)3] }));
        // Either term is expected to match regardless of case: "example.com" is in three's email,
        // and "CHESS" is in thirteen's profile.
        Assert.Equal(["thirteen", "three"], await Names(new UserQueryModel { ListTextSearch = ["example.com", "CHESS"] }));
        Assert.Equal(["thirteen"], await Names(new UserQueryModel { FullTextSearch = "Chess" }));
        Assert.Equal(["three"], await Names(new UserQueryModel { IsActive = true }));
        // three was created during the From day and thirteen after the To day, so a lower bound
        // that includes that whole day keeps only three.
        Assert.Equal(["three"], await Names(new UserQueryModel { CreatedOnDateFrom = new DateTime(2026, 1, 10), CreatedOnDateTo = new DateTime(2026, 1, 19) }));
    }

    [Fact]
    public async Task GetPageAsync_PagesAndSorts()
    {
        using var db = new TestDatabase();
        db.Seed(User("b"), User("c"), User("a"));
        var repository = db.NewRepository();

        var q = new UserQueryModel();
        var page = await repository.GetPageAsync(App, q);
        // An empty query is expected to be filled in place with page 1 and size 20.
        Assert.Equal((1, 20), (q.CurrentPage, q.PageSize));
        Assert.Equal(["a", "b", "c"], page.Content.Select(x => x.Name));

        // "-Name" sorts c, b, a. Page 2 of size 2 skips (2-1)*2 = 2 rows and holds only "a", while
        // TotalRecords still counts all 3.
        page = await repository.GetPageAsync(App, new UserQueryModel { Sort = "-Name", CurrentPage = 2, PageSize = 2 });
        Assert.Equal(3, page.TotalRecords);
        Assert.Equal(["a"], page.Content.Select(x => x.Name));
    }

    [Fact]
    public async Task ListUsersAsync_ReturnsOwnedOrActiveUsers()
    {
        using var db = new TestDatabase();
        var active = User("active");
        active.IsActive = true;
        var inactive = User("inactive");
        var other = User("other", OtherApp);
        db.Seed(active, inactive, other);
        var repository = db.NewRepository();
        Guid[] ids = [active.Id, inactive.Id, other.Id];

        // With App given, the OtherApp user is dropped even though its id is asked for. Without an
        // app, all three ids come back.
        Assert.Equal(["active", "inactive"], (await repository.ListUsersAsync(App, ids)).Select(x => x.UserName).Order());
        Assert.Equal(3, (await repository.ListUsersAsync(ids)).Count());
        Assert.Equal("active", Assert.Single(await repository.ListActiveUsersAsync(App, ids)).UserName);
    }

    [Fact]
    public async Task FindAsync_ServesTheCacheUntilItIsCleared()
    {
        using var db = new TestDatabase();
        var user = User("alice");
        user.PhoneNumber = "555";
        user.Email = "alice@example.com";
        db.Seed(user);
        Assert.Equal("alice", (await db.NewRepository().FindAsync(App, user.Id)).Name);

        await Rename(db, user.Id, "renamed");
        // A new repository still sees "alice", because it reads the cache shared through
        // TestDatabase, not the renamed row.
        Assert.Equal("alice", (await db.NewRepository().FindAsync(App, user.Id)).Name);
        // Passing true as ignoreCache reads the database and sees the rename.
        Assert.Equal("renamed", (await db.NewRepository().FindAsync(App, user.Id, true)).Name);

        await Rename(db, user.Id, "again");
        var repository = db.NewRepository();
        repository.InvalidCache(App, user.Id);
        Assert.Equal("again", (await repository.FindAsync(App, user.Id)).Name);

        Assert.Equal(user.Id, (await repository.FindUserByUsernameAsync(App, "alice")).Id);
        Assert.Equal(user.Id, (await repository.FindUserByPhoneNumberAsync(App, "555")).Id);
        Assert.Equal(user.Id, (await repository.FindUserByEmailAsync(App, "alice@example.com")).Id);
        // The same email under another application finds nothing.
        Assert.Null(await repository.FindUserByEmailAsync(OtherApp, "alice@example.com"));
    }

    private static async Task Rename(TestDatabase db, Guid id, string name)
    {
        using var context = db.NewContext();
        (await context.Users.FindAsync(id)).Name = name;
        await context.SaveChangesAsync();
    }

    [Fact]
    public async Task SaveAsync_AddsAndUpdatesThenClearsTheCache()
    {
        using var db = new TestDatabase();
        // The input's ApplicationId is expected to be replaced by App and its empty Id by a new
        // one. Both the creator and the modifier are expected to be the actor.
        var added = await db.NewRepository().SaveAsync(App, new IdmUser { UserName = "new", ApplicationId = OtherApp }, Actor);
        Assert.NotEqual(Guid.Empty, added.Id);
        Assert.Equal(App, added.ApplicationId);
        Assert.Equal((Actor, Actor), (added.CreatedByUserId, added.LastModifiedByUserId));
        Assert.NotNull(added.CreatedOnDate);
        Assert.Equal("new", (await db.NewRepository().FindAsync(App, added.Id)).UserName);

        var changed = User("changed");
        changed.Id = added.Id;
        // The batch updates the row whose Id matches and adds "second", so App ends with two
        // users.
        var batch = await db.NewRepository().SaveAsync(App, [changed, User("second")], Actor);
        Assert.Equal(2, batch.Count());
        Assert.Equal("changed", (await db.NewRepository().FindAsync(App, added.Id)).UserName);
        Assert.Equal(2, (await db.NewRepository().ListAllAsync(App)).Count());

        var stranger = User("stranger", OtherApp);
        db.Seed(stranger);
        var takeover = User("takeover");
        takeover.Id = stranger.Id;
        // Reusing an id owned by OtherApp is expected to fail, not move that user, and the
        // stranger's row stays as it was.
        await Assert.ThrowsAsync<DbUpdateException>(() => db.NewRepository().SaveAsync(App, takeover, Actor));
        Assert.Equal("stranger", (await db.NewRepository().FindAsync(OtherApp, stranger.Id)).UserName);
    }

    [Fact]
    public async Task DeleteAsync_RemovesByIdUsernameAndIds()
    {
        using var db = new TestDatabase();
        var (first, second, third, other) = (User("first"), User("second"), User("third"), User("other", OtherApp));
        db.Seed(first, second, third, other);

        await db.NewRepository().DeleteAsync(App, first.Id);
        await db.NewRepository().DeleteAsync(App, "second");
        // The list includes OtherApp's id, which is expected to be skipped, since that user is
        // found afterwards.
        await db.NewRepository().DeleteAsync(App, [third.Id, other.Id]);

        Assert.Empty(await db.NewRepository().ListAllAsync(App));
        Assert.NotNull(await db.NewRepository().FindAsync(OtherApp, other.Id));
        // Deleting an id or username that is not found is expected to throw ArgumentException with
        // the message "UserNotFound".
        Assert.Equal("UserNotFound", (await Assert.ThrowsAsync<ArgumentException>(() => db.NewRepository().DeleteAsync(App, first.Id))).Message);
        Assert.Equal("UserNotFound", (await Assert.ThrowsAsync<ArgumentException>(() => db.NewRepository().DeleteAsync(App, "nobody"))).Message);
    }
}
