// Stand-in for the SERP framework, which no registry serves: response codes.
namespace SERP.Framework.Models;

public enum Code
{
    BadRequest = 400
}
