using Jalridex.Mddso.Api.Mediator.Export.Spdx;

namespace Jalridex.Mddso.Api.Services.Export.Spdx;

public class SpdxDocumentBuilderFactory : ISpdxDocumentBuilderFactory
{
    public ISpdxDocumentBuilder CreateSpdxDocumentBuilder(SpdxVersion version)
    {
        return version switch
        {
            SpdxVersion.SpdxV3_0 => new SpdxV3DocumentBuilder(),
            _ => throw new NotImplementedException($"Spdx version {version} is not supported.")
        };
    }
}
