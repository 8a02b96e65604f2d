// Stand-in for the SERP framework, which no registry serves: the base entity with its tracking stamps.
namespace SERP.Framework.Entities;

public abstract class BaseEntity
{
    public Guid Id { get; set; }
    public Guid? CreatedByUserId { get; set; }
    public DateTime? CreatedOnDate { get; set; }
    public Guid? LastModifiedByUserId { get; set; }
    public DateTime? LastModifiedOnDate { get; set; }

    public void CreateTracking(Guid actorId)
    {
        CreatedByUserId = actorId;
        CreatedOnDate = DateTime.UtcNow;
    }

    public void UpdateTracking(Guid actorId)
    {
        LastModifiedByUserId = actorId;
        LastModifiedOnDate = DateTime.UtcNow;
    }
}
