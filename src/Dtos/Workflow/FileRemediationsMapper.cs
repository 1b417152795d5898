/*
 * Maps the three file remediation sections (source code, container, binary) between DTO and model
 * as extension methods, handing each section to its twigs DTO's own converter.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

public static class FileRemediationsMapper
{
    public static FileRemediations ToFileRemediations(this FileRemediationsDto dto)
    {
        // Every section is dereferenced without a null check, so the DTO must have all three set.
        return new FileRemediations(
            dto.SourceCode.ToModel(),
            dto.Container.ToModel(),
            dto.Binary.ToModel()
        );
    }

    public static FileRemediationsDto ToFileRemediationsDto(this FileRemediations model)
    {
        return new FileRemediationsDto
        {
            SourceCode = SourceCodeTwigsDto.FromModel(model.SourceCode),
            Container = ContainerTwigsDto.FromModel(model.Container),
            Binary = BinaryTwigsDto.FromModel(model.Binary)
        };
    }
}
