namespace Narwhal.Ui.Core;

/// <summary>
/// A sidebar group of the host front end; a host registers one per group.
/// </summary>
public interface IGroupFrontendSetting
{
}
