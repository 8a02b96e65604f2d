namespace Narwhal.Fe.InfrastructureMvc.Business.Authentication;

/// <summary>
/// Has no members yet and adds no claims.
/// </summary>
public class CustomUserClaimsProvider
{
    public CustomUserClaimsProvider()
    {

    }
}
