// Stand-in for the SERP framework, which no registry serves: user types, matched by their number.
namespace SERP.Identity.Entities.Enums;

public enum UserType
{
}
