namespace Narwhal.Ui.Core;

/// <summary>
/// A page of the host front end, as the sidebar lists it.
/// </summary>
public interface IFrontendSetting
{
    string Code { get; }
    string GroupCode { get; }
    string UrlPath { get; }
    string LanguageCode { get; }
    bool IsInMainSidebar { get; }
    int Order { get; }
}
