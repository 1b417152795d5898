/*
 * Exposes HTTP endpoints for reading packages and managing their labels, turning each call into
 * one mediator request and turning the handler's response into an HTTP result. Every action builds
 * a request record from route, query and body values, sends it through the shared mediator, and
 * either passes the response and a DTO projection to ReturnStatusCodesForHandlerResponse or maps
 * the result type itself with a switch. The package list and the lookup by ID can send a second
 * request that adds direct files to the packages. That second request runs only after the first
 * one has returned, and its failure is reported as 207 with whatever packages are in hand.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Mddso.Common.Extensions;
using Mddso.Common.Exceptions;
using Mddso.Common.Models.Packages;
using Jalridex.Mddso.Api.Dtos.Packages;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Mediator.Packages.AddPackageLabel;
using Jalridex.Mddso.Api.Mediator.Packages.DeletePackageLabel;
using Jalridex.Mddso.Api.Mediator.Packages.EnrichWithDirectFiles;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackageById;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackageByUid;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackageCves;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackageLabels;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackages;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackageUpdateInstructions;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackageVersions;
using Jalridex.Mddso.Api.Mediator.Packages.SearchPackagesByLabel;
using Jalridex.Mddso.Api.Mediator.Packages.UpdatePackageLabel;
using Jalridex.Mddso.Api.Models;
using Jalridex.Mddso.Api.Models.Labels;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Models.Packages;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using System.Text;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// The class is reachable under both api/Packages and api/v{version}/packages. The class-level
/// policy is combined with, not replaced by, the plain [Authorize] on each action, so every
/// endpoint here needs HasAdministrativePrivileges.
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/packages")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Packages")]
public class PackagesController : ControllerBase
{
    /// <summary>
    /// The single dependency. Each action sends its requests through it, and the class holds no
    /// other state between calls.
    /// </summary>
    private readonly IMediator _mediator;

    public PackagesController(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    ///     Retrieves a paginated, sortable list of packages
    /// </summary>
    [HttpGet]
    [Authorize]
    [EndpointSummary("Retrieves a paginated, sortable list of packages")]
    [ProducesResponseType(typeof(PackagesPageDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(PackagesPageDto), StatusCodes.Status207MultiStatus)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<PackagesPageDto>> GetPackages(
        [FromQuery] GetPackagesQueryParams queryParams,
        [FromQuery] PackagesSortBy? sortBy = default,
        [FromQuery] SortDirection? sortDir = default,
        [FromQuery] ushort? page = default,
        [FromQuery] ushort? pageSize = default,
        CancellationToken cancellationToken = default)
    {
        // The query parameter object's filter fields are copied one to one. The pagination record
        // takes pageSize first and page second, so swapping these arguments would swap page number
        // and size. Both may be null, and defaults are left to the request side.
        GetPackagesQueryRequest request = new()
        {
            Name = queryParams.Name,
            Ecosystem = queryParams.Ecosystem,
            Version = queryParams.Version,
            Vulnerabilities = queryParams.Vulnerabilities,
            LicenseRisks = queryParams.LicenseRisks,
            Connection = queryParams.Connection,
            Repository = queryParams.Repository,
            Reference = queryParams.Reference,
            ScanId = queryParams.ScanId,
            StepSha256 = queryParams.StepSha256,
            Search = queryParams.Search,
            SortBy = sortBy,
            SortDir = sortDir,
            Pagination = new(pageSize, page),
        };
        // Enrichment may only start once this returns, because it works on the page this query
        // produced.
        GetPackagesQueryResponse response = await _mediator.Send(request, cancellationToken);
        if (response.Result != HandlerResponse.ResultType.Success)
        {
            // On any non-success result, the original response and its own PackagesPage decide the
            // status and body, and the enrichment step is never reached.
            return this.ReturnStatusCodesForHandlerResponse(
                response,
                r => r.PackagesPage);
        }

        PackagesPageDto packagesPage = response.PackagesPage;

        // If includeDirectFiles is requested, enrich the packages
        if (queryParams.IncludeDirectFiles == true && packagesPage.Packages.Count > 0)
        {
            // ToList hands the handler a fresh list rather than the page's own collection object.
            EnrichWithDirectFilesResponse enrichmentResponse = await _mediator.Send(
                new EnrichWithDirectFilesRequest { Packages = packagesPage.Packages.ToList() },
                cancellationToken);

            // Replace packages with enriched versions
            packagesPage = packagesPage with { Packages = enrichmentResponse.EnrichedPackages ?? packagesPage.Packages };

            // The page is replaced before this check so that a partial enrichment still returns
            // whatever packages came back. A null result keeps the unenriched packages rather than
            // a null Packages field.
            if (enrichmentResponse.Result != HandlerResponse.ResultType.Success)
            {
                // 207 is returned with the page as body alone. Unlike the by-ID endpoint, the
                // enrichment handler's result and message are not included.
                return StatusCode(StatusCodes.Status207MultiStatus, packagesPage);
            }
        }

        // Success path. The projection ignores its argument and returns the possibly enriched
        // page, while the status still comes from the first query's response.
        return this.ReturnStatusCodesForHandlerResponse(
            response,
            _ => packagesPage);
    }

    [HttpGet("versions")]
    [Authorize]
    [EndpointSummary("Retrieves all versions of a specific package by its name and ecosystem")]
    public async Task<ActionResult<GetPackageVersionsDtoResponse>> GetPackageVersions(
        [FromQuery] string ecosystem,
        [FromQuery] string packageName,
        CancellationToken cancellationToken)
    {
        // Both values come straight from the query string with no checks here. Any validation of
        // empty names or unknown ecosystems is left to the handler.
        GetPackageVersionsQueryRequest request = new()
        {
            PackageName = packageName,
            Ecosystem = ecosystem,
        };

        GetPackageVersionsQueryResponse response = await _mediator.Send(request, cancellationToken);

        // Each version entity is mapped through PackageVersionDto.FromEntity. Unlike the CVE and
        // label-search projections, Versions is read without a null check.
        return this.ReturnStatusCodesForHandlerResponse(response, r => new GetPackageVersionsDtoResponse
        {
            PackageName = r.PackageName,
            Ecosystem = r.Ecosystem,
            Versions = r.Versions.Select(PackageVersionDto.FromEntity).ToList(),
            Result = r.Result,
            ResponseMessage = r.ResponseMessage,
        });
    }

    [HttpGet("{id}")]
    [Authorize]
    [EndpointSummary("Retrieves a package by its internal database ID")]
    public async Task<ActionResult<GetPackageResponse>> GetPackageById(
        [FromRoute] string id,
        [FromQuery] bool includeDirectFiles = false,
        CancellationToken cancellationToken = default)
    {
        // The id is passed as the raw route string. Its format is not checked in this method.
        GetPackageByIdQueryRequest request = new()
        {
            Id = id,
        };

        GetPackageByIdQueryResponse response = await _mediator.Send(request, cancellationToken);

        // The DTO is built before the result is inspected. A response without a package yields
        // null, which also keeps the enrichment block below from running.
        PackageDto? package = response.Package is not null ? PackageDto.FromEntity(response.Package) : null;

        // If includeDirectFiles is requested, enrich the package
        if (includeDirectFiles && package is not null)
        {
            // The collection expression wraps the one package in a list so the same enrichment
            // request type as the paged list can be reused.
            EnrichWithDirectFilesResponse enrichmentResponse = await _mediator.Send(
                new EnrichWithDirectFilesRequest { Packages = [package] },
                cancellationToken);

            if (enrichmentResponse.Result != HandlerResponse.ResultType.Success)
            {
                // The 207 body carries the package as mapped above, together with the enrichment
                // handler's result and message rather than the lookup's. For example, a successful
                // lookup followed by a failed enrichment reports the enrichment's result type.
                return StatusCode(StatusCodes.Status207MultiStatus, new GetPackageResponse
                {
                    Package = package,
                    Result = enrichmentResponse.Result,
                    ResponseMessage = enrichmentResponse.ResponseMessage,
                });
            }
        }

        // The lookup's own result and message are copied into the body. The prebuilt package is
        // used instead of remapping from the lambda argument.
        return this.ReturnStatusCodesForHandlerResponse(response, _ => new GetPackageResponse
        {
            Package = package,
            Result = response.Result,
            ResponseMessage = response.ResponseMessage,
        });
    }

    /// <summary>
    ///     Retrieves a package by its universal package UID
    /// </summary>
    [HttpGet("by-uid/{uidInB64}")]
    [Authorize]
    [EndpointSummary("Retrieves a package by its universal package UID")]
    public async Task<ActionResult<GetPackageResponse>> GetPackageByUid(
        [FromRoute] string uidInB64,
        CancellationToken cancellationToken = default)
    {
        // The route segment is URL-decoded, then Base64-decoded, then read as UTF-8, in that
        // order, because the UID is sent Base64-encoded and may arrive percent-escaped. Input that
        // is not valid Base64 after decoding is answered with 400, so no request reaches the
        // mediator.
        string uid;
        try
        {
            // For example, "YQ%3D%3D" is unescaped to "YQ==", which Base64-decodes to the single
            // byte 0x61 and reads as "a". UTF-8 decoding replaces invalid byte sequences instead
            // of throwing, so only the Base64 step can raise the FormatException caught here.
            uid = Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(uidInB64)));
        }
        catch (FormatException)
        {
            // Bare 400 with no body, unlike the other error paths, which return a handler response
            // or problem details.
            return BadRequest();
        }

        // The decoded text is sent unchanged. An empty route value decodes to an empty string and
        // is still passed on.
        GetPackageByUidQueryRequest request = new()
        {
            Uid = uid,
        };

        GetPackageByUidQueryResponse response = await _mediator.Send(request, cancellationToken);

        // A null entity maps to a null Package, so the body shape stays the same whatever the
        // result type.
        return this.ReturnStatusCodesForHandlerResponse(response, r => new GetPackageResponse
        {
            Package = r.Package is not null ? PackageDto.FromEntity(r.Package) : null,
            Result = r.Result,
            ResponseMessage = r.ResponseMessage,
        });
    }

    /// <summary>
    /// The id is used only to build the request. Lookup and missing-package handling belong to the
    /// handler.
    /// </summary>
    [HttpGet("{id}/cves")]
    [Authorize]
    [EndpointSummary("Retrieves CVEs associated with a specific package")]
    public async Task<ActionResult<GetPackageCvesDtoResponse>> GetPackageCves(
        [FromRoute] string id,
        CancellationToken cancellationToken = default)
    {
        GetPackageCvesQueryRequest request = new()
        {
            Id = id,
        };

        // Cancellation is forwarded so an aborted HTTP request can stop the handler.
        GetPackageCvesQueryResponse response = await _mediator.Send(request, cancellationToken);

        // The null-conditional keeps a missing CVE list as null in the DTO instead of an empty
        // list.
        return this.ReturnStatusCodesForHandlerResponse(response, r => new GetPackageCvesDtoResponse
            {
                Cves = r.Cves?.Select(CveDto.FromModel).ToList(),
                Result = r.Result,
                ResponseMessage = r.ResponseMessage,
            });
    }

    /// <summary>
    /// The documented response types list 404 and 500 with the same DTO as 200, so error bodies
    /// keep the command and message fields.
    /// </summary>
    [HttpGet("{id}/update-instructions")]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [EndpointSummary("Retrieves the ecosystem-specific upgrade command for a package")]
    [ProducesResponseType(typeof(GetPackageUpdateInstructionsDtoResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(GetPackageUpdateInstructionsDtoResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(GetPackageUpdateInstructionsDtoResponse), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<GetPackageUpdateInstructionsDtoResponse>> GetPackageUpdateInstructions(
        [FromRoute] string id,
        CancellationToken cancellationToken = default)
    {
        GetPackageUpdateInstructionsQueryRequest request = new()
        {
            Id = id,
        };

        GetPackageUpdateInstructionsQueryResponse response = await _mediator.Send(request, cancellationToken);

        // Every field is copied unchanged, including Message, which is separate from
        // ResponseMessage.
        return this.ReturnStatusCodesForHandlerResponse(response, r => new GetPackageUpdateInstructionsDtoResponse
            {
                PackageId = r.PackageId,
                Ecosystem = r.Ecosystem,
                Command = r.Command,
                Message = r.Message,
                Result = r.Result,
                ResponseMessage = r.ResponseMessage,
            });
    }

    /// <summary>
    /// Unlike the DTO endpoints, this one returns the mediator response type itself as the body.
    /// </summary>
    [HttpGet("{id}/labels")]
    [Authorize]
    [EndpointSummary("Retrieves all labels for a specific package")]
    public async Task<ActionResult<GetPackageLabelsQueryResponse>> GetPackageLabels(
        [FromRoute] string id,
        CancellationToken cancellationToken = default)
    {
        GetPackageLabelsQueryRequest request = new()
        {
            PackageId = id,
        };

        GetPackageLabelsQueryResponse response = await _mediator.Send(request, cancellationToken);

        // NotFound and Success put the whole response in the body. Every other result type becomes
        // problem details, with only ResponseMessage as detail and the status taken from
        // MapToHttpStatusCode.
        return response.Result switch
        {
            HandlerResponse.ResultType.NotFound => NotFound(response),
            HandlerResponse.ResultType.Success => Ok(response),
            _ => Problem(response.ResponseMessage, statusCode: response.Result.MapToHttpStatusCode()),
        };
    }

    /// <summary>
    /// The body type is written with global:: because, inside the Jalridex namespace, a bare Mddso
    /// would resolve to Jalridex.Mddso rather than the top-level Mddso.Common namespace.
    /// </summary>
    [HttpPost("{id}/labels")]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [EndpointSummary("Adds a label to a package")]
    public async Task<ActionResult<AddPackageLabelCommandResponse>> AddPackageLabel(
        [FromRoute] string id,
        [FromBody] global::Mddso.Common.Models.Packages.PackageLabel label,
        CancellationToken cancellationToken = default)
    {
        AddPackageLabelCommandRequest request = new()
        {
            PackageId = id,
            Label = label,
        };

        AddPackageLabelCommandResponse response = await _mediator.Send(request, cancellationToken);

        // On success this returns 201 with a Location header built from GetPackageLabels and the
        // same id. Renaming that action or its id parameter would break the link, which nameof
        // only partly guards against.
        return response.Result switch
        {
            HandlerResponse.ResultType.NotFound => NotFound(response),
            HandlerResponse.ResultType.Success => CreatedAtAction(
                nameof(GetPackageLabels),
                new { id },
                response),
            _ => Problem(response.ResponseMessage, statusCode: response.Result.MapToHttpStatusCode()),
        };
    }

    /// <summary>
    /// The label key comes from the route and the new value from the body, so a body cannot move a
    /// label to another key.
    /// </summary>
    [HttpPut("{id}/labels/{key}")]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [EndpointSummary("Updates a label in a package")]
    public async Task<ActionResult<UpdatePackageLabelCommandResponse>> UpdatePackageLabel(
        [FromRoute] string id,
        [FromRoute] string key,
        [FromBody] UpdateLabelRequest request,
        CancellationToken cancellationToken = default)
    {
        // The body's Value and ValueType become the new value pair. The key and id are taken only
        // from the route.
        UpdatePackageLabelCommandRequest commandRequest = new()
        {
            PackageId = id,
            LabelKey = key,
            NewValue = request.Value,
            NewValueType = request.ValueType,
        };

        UpdatePackageLabelCommandResponse response = await _mediator.Send(commandRequest, cancellationToken);

        // This uses the same three-way mapping as the label read and delete endpoints, returning
        // 200 with the response on success.
        return response.Result switch
        {
            HandlerResponse.ResultType.NotFound => NotFound(response),
            HandlerResponse.ResultType.Success => Ok(response),
            _ => Problem(response.ResponseMessage, statusCode: response.Result.MapToHttpStatusCode()),
        };
    }

    [HttpDelete("{id}/labels/{key}")]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [EndpointSummary("Deletes a label from a package")]
    public async Task<ActionResult<DeletePackageLabelCommandResponse>> DeletePackageLabel(
        [FromRoute] string id,
        [FromRoute] string key,
        CancellationToken cancellationToken = default)
    {
        // No body is read. The id and key in the route are all the handler gets.
        DeletePackageLabelCommandRequest request = new()
        {
            PackageId = id,
            LabelKey = key,
        };

        DeletePackageLabelCommandResponse response = await _mediator.Send(request, cancellationToken);

        return response.Result switch
        {
            HandlerResponse.ResultType.NotFound => NotFound(response),
            HandlerResponse.ResultType.Success => Ok(response),
            _ => Problem(response.ResponseMessage, statusCode: response.Result.MapToHttpStatusCode()),
        };
    }

    /// <summary>
    /// The literal "search/labels" segment means this route is not read as a package id. ASP.NET
    /// Core route matching favours literal segments over the "{id}" parameter.
    /// </summary>
    [HttpGet("search/labels")]
    [Authorize]
    [EndpointSummary("Searches for packages by label key and optionally value")]
    public async Task<ActionResult<SearchPackagesByLabelDtoResponse>> SearchPackagesByLabel(
        [FromQuery] string key,
        [FromQuery] string? value = null,
        CancellationToken cancellationToken = default)
    {
        // A missing value stays null and is passed on as is. What a null value matches is decided
        // by the handler.
        SearchPackagesByLabelQueryRequest request = new()
        {
            Key = key,
            Value = value,
        };

        SearchPackagesByLabelQueryResponse response = await _mediator.Send(request, cancellationToken);

        // A null Packages list stays null in the DTO. Otherwise each entity is mapped with
        // PackageDto.FromEntity, as in the single-package endpoints.
        return this.ReturnStatusCodesForHandlerResponse(response, r => new SearchPackagesByLabelDtoResponse
            {
                Packages = r.Packages?.Select(PackageDto.FromEntity).ToList(),
                Result = r.Result,
                ResponseMessage = r.ResponseMessage,
            });
    }
}
