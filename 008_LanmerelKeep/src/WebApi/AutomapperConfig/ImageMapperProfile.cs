/*
 * Maps image pointers to API image models and back through the KeepObject base maps, building each
 * Href from the folder id and the image id.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class ImageMapperProfile : Profile
    {
        public ImageMapperProfile()
        {
            CreateMap<ImagePointer, ImageInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Image, o =>
                {
                    // Image is not filled by the mapper, so only the pointer's metadata and its
                    // Href come out of this map.
                    o.Ignore();
                })
                .ForMember(x => x.Href, o =>
                {
                    o.MapFrom(s => $"/api/f/{s.InFolderId}/images/{s.Id}");
                });
            CreateMap<ImageInfo, ImagePointer>()
                .IncludeBase<BaseInfo, KeepObject>();
        }
    }
}
