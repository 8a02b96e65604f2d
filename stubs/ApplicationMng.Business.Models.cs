// Stand-in for the SERP framework, which no registry serves: an application as the services return it.
namespace SERP.ApplicationMng.Business.Models;

public class ApplicationModel
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}
