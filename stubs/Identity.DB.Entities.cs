// Stand-in for the SERP framework, which no registry serves: the user and its links to applications.
using Microsoft.EntityFrameworkCore;
using SERP.Framework.Entities;

namespace SERP.Identity.DB.Entities;

public class IdmUser : BaseEntity
{
    public Guid ApplicationId { get; set; }
    public bool? IsSuperUser { get; set; }
    public bool? IsHidden { get; set; }
    public string UserName { get; set; }
    public string Name { get; set; }
    public string PhoneNumber { get; set; }
    public string Email { get; set; }
    public string AvatarUrl { get; set; }
    public int? Type { get; set; }
    public string Password { get; set; }
    public string PasswordSalt { get; set; }
    public string SettingValues { get; set; }
    public string UserDetail { get; set; }
    public bool? IsActive { get; set; }
    public DateTime? JoinDate { get; set; }
    public DateTime? LastActivityDate { get; set; }
    public DateTime? LastLoginDate { get; set; }
    public DateTime? LastLogoutDate { get; set; }
    public int? FailedPassCount { get; set; }
    public DateTime? LastFailedPassTime { get; set; }
    public DateTime? LockTime { get; set; }
    public bool? ForceChangePassword { get; set; }
    public DateTime? LastChangePassword { get; set; }
    public string UserProfile { get; set; }
    public string UserProfile2 { get; set; }
    public string LabelsObjs { get; set; }
    public string TypeObj { get; set; }
    public string GroupType { get; set; }
    public Guid? GroupId { get; set; }
    public string GroupName { get; set; }
    public string MetadataContentObjs { get; set; }
    public string MetaContentType { get; set; }
    public bool? TwoFactorEnabled { get; set; }
    public string TwoFactorRefProvider { get; set; }
    public string TwoFactorSecret { get; set; }
}

[PrimaryKey(nameof(UserId), nameof(AppId))]
public class IdmUserApplication
{
    public Guid UserId { get; set; }
    public Guid AppId { get; set; }
}
