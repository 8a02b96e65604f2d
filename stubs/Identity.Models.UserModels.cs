// Stand-in for the SERP framework, which no registry serves: the user query.
using SERP.Identity.Entities.Enums;

namespace SERP.Identity.Models.UserModels;

public class UserQueryModel
{
    public string Sort { get; set; }
    public int? CurrentPage { get; set; }
    public int? PageSize { get; set; }
    public int? Type { get; set; }
    public Guid? Id { get; set; }
    public List<Guid> ListId { get; set; }
    public bool? IsActive { get; set; }
    public string GroupType { get; set; }
    public List<UserType> UserTypes { get; set; }
    public string UserName { get; set; }
    public DateTime? CreatedOnDateFrom { get; set; }
    public DateTime? CreatedOnDateTo { get; set; }
    public List<string> ListTextSearch { get; set; }
    public string FullTextSearch { get; set; }
    public string UserProfile { get; set; }
}
