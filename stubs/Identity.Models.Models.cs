// Stand-in for the SERP framework, which no registry serves: a sidebar entry.
namespace SERP.Identity.Models.Models;

public class NavigationModel
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string LanguageCode { get; set; }
    public string UrlRewrite { get; set; }
    public int Order { get; set; }
    public bool IsActive { get; set; }
    public List<NavigationModel> SubChild { get; set; }
}
