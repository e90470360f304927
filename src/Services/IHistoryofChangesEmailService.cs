using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Services;

/// <summary>
/// Represents a service for managing emails
/// </summary>
public partial interface IHistoryofChangesEmailService
{
    Task EmailLogAsync();
}
