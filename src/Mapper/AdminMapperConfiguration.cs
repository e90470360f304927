/*
 * Registers AutoMapper maps between the history record and settings types and their admin models.
 * Ignored destination members are not set by these maps and must be filled in elsewhere. When a
 * model is mapped onto existing settings, the settings' Version keeps its current value.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using MelveVo.Plugin.Misc.HistoryofChanges.Models;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Mapper;

/// <summary>
/// Represents AutoMapper configuration for admin area models
/// </summary>
public class AdminMapperConfiguration : AutoMapper.Profile, IOrderedMapperProfile
{
    public AdminMapperConfiguration()
    {
        CreateMap<HistoryRec, HistoryRecModel>()
            .ForMember(dest => dest.EntityName, mo => mo.Ignore())
            .ForMember(dest => dest.EntityUrl, mo => mo.Ignore());

        CreateMap<HistoryofChangesSettings, ConfigureModel>()
            .ForMember(dest => dest.StoreUrl, mo => mo.Ignore())
            .ForMember(dest => dest.LicenseStatus, mo => mo.Ignore())
            .ForMember(dest => dest.AvailableProperties, mo => mo.Ignore())
            .ForMember(dest => dest.CheckedProperties, mo => mo.Ignore());

        CreateMap<ConfigureModel, HistoryofChangesSettings>()
            .ForMember(dest => dest.Version, mo => mo.Ignore());
    }

    /// <summary>
    /// Order of this mapper implementation
    /// </summary>
    public int Order => 0;
}
