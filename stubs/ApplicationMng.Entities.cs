// Stand-in for the SERP framework, which no registry serves: a stored application.
namespace SERP.ApplicationMng.Entities;

public class SystemApplication
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}
