using Narwhal.Ui.Core;

namespace Example;

/// <summary>
/// One of this host's pages, as the sidebar lists it.
/// </summary>
public record FrontendSetting(string Code, string GroupCode, string UrlPath, string LanguageCode, bool IsInMainSidebar, int Order) : IFrontendSetting;
