/*
 * Holds one shared constant: the key "Culture", named as the culture cookie key.
 */
namespace Narwhal.Fe.InfrastructureMvc.Business;

public static class LanguageUiConstants
{
    public const string CultureCookieKey = "Culture";
}
