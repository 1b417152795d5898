// Namespaces that first-commit files import but from which they use no type any more. A using directive of a
// namespace that does not exist does not compile, so each is declared here.
namespace Jalridex.Mddso.Api.Common.Attributes { }
namespace Jalridex.Mddso.Api.Configuration.Settings { }
namespace Jalridex.Mddso.Api.Constants.Auth { }
namespace Jalridex.Mddso.Api.Domain.Http { }
namespace Jalridex.Mddso.Api.Dtos.Core { }
namespace Jalridex.Mddso.Api.Dtos.Policy { }
namespace Jalridex.Mddso.Api.Dtos.Service.GetService { }
namespace Jalridex.Mddso.Api.EventBus.Events.Filter.RpcResponses { }
namespace Jalridex.Mddso.Api.EventBus.Events.Scan.GetFile { }
namespace Jalridex.Mddso.Api.Events { }
namespace Jalridex.Mddso.Api.Integrations.Teams { }
namespace Jalridex.Mddso.Api.Middlewares { }
namespace Jalridex.Mddso.Api.Models.Export.CycloneDx { }
namespace Jalridex.Mddso.Api.Models.Export.Cyclonedx { }
namespace Jalridex.Mddso.Api.Models.Responses.DataModels.MetaScan { }
namespace Jalridex.Mddso.Api.Models.Users.Authentication.Validator { }
namespace Jalridex.Mddso.Api.Services.Events { }
namespace Jalridex.Mddso.Api.SettingsOptions { }

// Shared-library namespaces imported with nothing used from them; a namespace with no type is not part of
// a library's metadata, so they are declared in this compilation.
namespace Mddso.Common.Configurations { }
namespace Mddso.Common.Enums { }
namespace Mddso.Common.Exceptions { }
namespace Mddso.Common.Models.MetaScan { }
namespace Mddso.Common.Storage { }
namespace Mddso.Grpc.MDCS { }
