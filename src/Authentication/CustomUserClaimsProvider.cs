/*
 * Implements IUserClaimsProvider and declares nothing of its own beyond an empty parameterless
 * constructor.
 */
using SERP.Identity.Business.Authentication;

namespace Narwhal.Fe.InfrastructureMvc.Business.Authentication;

public class CustomUserClaimsProvider : IUserClaimsProvider
{
    public CustomUserClaimsProvider()
    {

    }
}
