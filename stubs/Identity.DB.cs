// Stand-in for the SERP framework, which no registry serves: the users database and navigation entries.
using Microsoft.EntityFrameworkCore;
using SERP.Identity.DB.Entities;

namespace SERP.Identity.DB;

public class UsersManagementDataContext : DbContext
{
    public UsersManagementDataContext(DbContextOptions<UsersManagementDataContext> options) : base(options)
    {
    }

    public DbSet<IdmUser> Users { get; set; }
    public DbSet<IdmUserApplication> UserApplications { get; set; }
}

public class BsdNavigation
{
    public string Code { get; set; }
    public string ParentCode { get; set; }
    public string Name { get; set; }
    public string LanguageCode { get; set; }
    public string UrlRewrite { get; set; }
    public int Order { get; set; }
    public bool IsActive { get; set; }
}
