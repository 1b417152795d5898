using System.Linq;
using Microsoft.IdentityModel.Tokens;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Entities;
using Mddso.Common.Helpers.Packages;
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Models.Export.Spdx.V3;

namespace Jalridex.Mddso.Api.Services.Export.Spdx;

public class SpdxV3DocumentBuilder : ISpdxDocumentBuilder
{
    /// <summary>
    /// Dedup keys of packages already turned into elements, kept across WithPackages calls; a key
    /// is the package Uid or, when that is null, name, version and ecosystem joined.
    /// </summary>
    private readonly HashSet<string> processedPackages = [];
    /// <summary>
    /// Last number handed out per type name; GenerateSpdxId increments it.
    /// </summary>
    private readonly Dictionary<string, int> elementTypeCounter = [];
    
    /// <summary>
    /// A linked list so the creation info can be put at the front after other core elements were
    /// appended; Build emits these before every other element.
    /// </summary>
    private readonly LinkedList<ElementV3> coreElements = [];
    private readonly List<SbomElementV3> softwareElements = [];
    private readonly List<SbomElementV3> securityElements = [];
    private readonly List<SbomElementV3> licenseElements = [];
    private readonly List<RelationshipV3> relationships = [];

    /// <summary>
    /// The timestamp is taken once, when the builder is constructed, in UTC with second precision
    /// and a Z suffix.
    /// </summary>
    private readonly CreationInfoV3 creationInfo = new()
    {
        Created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
        SpecVersion = "3.0.1",
        CreatedBy = [],
    };

    private SbomV3 sbom = null!;
    private SpdxDocumentV3 spdxDocument = null!;

    public SpdxV3DocumentBuilder()
    {
        // As the first ID generated on a new builder this is "mdssc:Tool-1".
        var tool = InstantiateCoreElement(new ToolV3{
            SpdxId = GenerateSpdxId(typeof(ToolV3)),
            Name = "MetaDefender Software Supply Chain SPDX® Generator",
            Description = "MetaDefender Software Supply Chain tool for generating SPDX® Software Bill of Materials (SBOM) documents",
        });
        
        creationInfo.CreatedUsing = [tool.SpdxId];
        // Elements refer to creation info through this blank-node id instead of embedding it, so
        // every CreationInfo below is just this string.
        creationInfo.Id = "_:b0";
        // AddFirst places it ahead of the tool that was already appended.
        coreElements.AddFirst(creationInfo);
        
        tool.CreationInfo = creationInfo.Id;
        
        // Must run after the Id is set, because the SBOM and document copy creationInfo.Id.
        InitializeDocument();
    }

    public ISpdxDocumentBuilder WithPackages(List<Package> packages)
    {
        foreach (var package in packages)
        {
            // Without a Uid, name "lodash", version "4.17.21" and ecosystem "npm" give the key
            // "lodash4.17.21npm".
            var packageKey = package.Uid ?? FormatPackageKey(package.Name, package.Version, package.Ecosystem);
            
            if (processedPackages.Contains(packageKey)) continue;
            
            processedPackages.Add(packageKey);
            
            // Suppliers are matched by name only, so all packages without a supplier name share
            // one "Unknown Supplier" agent.
            var supplier = softwareElements.FirstOrDefault(e => 
                e is AgentV3 agentV3 && agentV3.Name == (package.SupplierName ?? "Unknown Supplier")) as AgentV3;

            var spdxPackage = new PackageV3
            {
                SpdxId = GenerateSpdxId(typeof(PackageV3)),
                Name = package.Name,
                CreationInfo = creationInfo.Id,
                PackageUrl = package.Uid ?? "pkg:generic/unknown",
                SuppliedBy = supplier?.SpdxId ?? InstantiateSoftwareElement(new AgentV3{
                    SpdxId = GenerateSpdxId(typeof(AgentV3)), 
                    Name = package.SupplierName ?? "Unknown Supplier",
                    CreationInfo = creationInfo.Id
                }).SpdxId,
                PackageVersion = package.Version,
                ReleaseTime = package.ReleaseDate,
                PrimaryPurpose = package.Archive == true ? SoftwarePurposeV3.archive : package.Executable == true ? SoftwarePurposeV3.executable : SoftwarePurposeV3.library,
                ExternalIdentifier = [
                    new ExternalIdentifierV3
                    {
                        Identifier = package.Ecosystem,
                        ExternalIdentifierType = ExternalIdentifierTypeV3.packageManager
                    }
                ]
            };

            // Make the SBOM a pseudo-package
            if (sbom.RootElement.Count == 0)
            {
                // Only the first package added while the root list is still empty becomes the SBOM
                // root; later packages and later calls leave it unchanged.
                sbom.RootElement.Add(spdxPackage.SpdxId);
            }
            
            // Null becomes an empty list, so every package still gets a vulnerability element and
            // a hasAssociatedVulnerability link even with no CVEs.
            PopulateSecurityInformation(package.Name, package.Vulnerabilities ?? [], spdxPackage);
            PopulateLicenseInformation(package, spdxPackage);
            // Dependencies are looked up among softwareElements as they are now, so only packages
            // or dependencies added earlier can be reused.
            PopulatePackageDependencies(package, spdxPackage);
            
            // The package is added after its supplier, vulnerability and dependency elements.
            softwareElements.Add(spdxPackage);
        }
        
        return this;
    }

    public ISpdxDocumentBuilder WithUserInfo(UserInfo userInfo)
    {
        // The person is appended at the end of the core list.
        var person = InstantiateCoreElement(new PersonV3
        {
            SpdxId = GenerateSpdxId(typeof(PersonV3)),
            Name = userInfo.UserName,
            CreationInfo = creationInfo.Id
        });
        
        // Set this to the top since it's more important than most of the stuff we generated *before* reading things like user info.
        coreElements.Remove(creationInfo);
        // The with copy keeps the same blank-node Id, so every element that already references it
        // stays valid, and adds the person as creator.
        coreElements.AddFirst(creationInfo with { CreatedBy = [person.SpdxId] });
        
        return this;
    }

    public SpdxExport Build()
    {
        // Union uses default equality and keeps the order software, license, security.
        var allElements = softwareElements.Union(licenseElements).Union(securityElements);
        var allElementsList = allElements.Select(e => e.SpdxId).ToList();
        // The document already lists the SBOM from the constructor; here both receive every
        // non-core element id.
        sbom.Element.AddRange(allElementsList);
        spdxDocument.Element.AddRange(allElementsList);

        return new SpdxExportV3
        {
            Elements = coreElements.Union(allElements).ToList()
        };
    }

    private void PopulateLicenseInformation(Package package, PackageV3 spdxPackage)
    {
        if (package.Licenses == null)
        {
            return;
        }
        
        // DistinctBy keeps the first license per Id, so a license in both Allowed and Blocked
        // produces a single relationship.
        var licenses = (package.Licenses.Allowed?.Union(package.Licenses.Blocked ?? []).DistinctBy(lic => lic.Id)) ?? [];

        foreach (var spdxLicense in licenses)
        {
            // Each license gets its own relationship; these do not go through AddRelationship's
            // merging.
            AddLicense(spdxPackage, spdxLicense); 
        }
    }

    private void PopulatePackageDependencies(Package package, PackageV3 spdxPackage)
    {
        if (package.Dependencies == null)
        {
            return;
        }

        foreach (var dependency in package.Dependencies)
        {
            // A match needs the same name, version and a packageManager identifier equal to the
            // ecosystem; earlier top-level packages and earlier dependencies both qualify.
            var dependencyPackage = softwareElements.FirstOrDefault(e => e is PackageV3 p && p.Name == dependency.PackageName && p.PackageVersion == dependency.PackageVersion && (p.ExternalIdentifier?.Any(eI => eI.ExternalIdentifierType == ExternalIdentifierTypeV3.packageManager && eI.Identifier == dependency.Ecosystem) ?? false)) as PackageV3;
            
            if (dependencyPackage is null)
            {
                // Dependency packages get no supplier and fall back to the generic purl when the
                // dependency has no Uid.
                dependencyPackage = new PackageV3
                {
                    SpdxId = GenerateSpdxId(typeof(PackageV3)),
                    Name = dependency.PackageName,
                    CreationInfo = creationInfo.Id,
                    PackageUrl = dependency.Uid ?? "pkg:generic/unknown",
                    PackageVersion = dependency.PackageVersion,
                    PrimaryPurpose = SoftwarePurposeV3.library,
                    ExternalIdentifier = [
                        new ExternalIdentifierV3
                        {
                            ExternalIdentifierType = ExternalIdentifierTypeV3.packageManager,
                            Identifier = dependency.Ecosystem
                        }
                    ]
                };
                softwareElements.Add(dependencyPackage);

                // Vulnerabilities are attached only when the dependency element is first created,
                // so a reused dependency is not given a second vulnerability element.
                PopulateSecurityInformation(dependency.PackageName,
                    PackageHelper.ExtractVulnerabilities(dependency.Vulnerabilities?
                        .Where(v => v is not null)
                        .Select(v => v) ?? []), dependencyPackage);
            }
            
            // Any relationship from this package already pointing at the dependency, of whatever
            // type, suppresses a new link, so a dependency listed twice is linked once.
            var existingRelationship = relationships.FirstOrDefault(r => 
                r.To.Contains(dependencyPackage.SpdxId) && r.From == spdxPackage.SpdxId);

            if (existingRelationship == null)
            {
                AddRelationship(spdxPackage, dependencyPackage, SpdxRelationshipTypeV3.dependsOn);
            }
        }
    }

    private void PopulateSecurityInformation(string packageName, List<Cve> vulnerabilities, PackageV3 spdxPackage)
    {
        if (vulnerabilities == null)
        {
            return;
        }

        // The locator is set only when the link helper returns a non-empty string; otherwise it
        // stays null.
        var securityExternalId = vulnerabilities.Select(v => new ExternalIdentifierV3
        {
            Identifier = v.Id,
            ExternalIdentifierType = ExternalIdentifierTypeV3.cve,
            IdentifierLocator = SpdxConstants.CveLink(v.Id)?.IsNullOrEmpty() == false ? [SpdxConstants.CveLink(v.Id)!] : null
        });
        
        // Aliases are deduplicated across all of the package's CVEs and tagged as securityOther.
        var aliases = vulnerabilities.Where(v => v.Aliases is { Count: > 0 })
            .SelectMany(v => v.Aliases!)
            .Distinct()
            .Select(alias => new ExternalIdentifierV3
            {
                Identifier = alias,
                ExternalIdentifierType = ExternalIdentifierTypeV3.securityOther,
                Comment = "CVE Alias"
            });
        
        // CWEs from all CVEs are flattened without deduplication here.
        var cwes = vulnerabilities.SelectMany(v => v.Cwes ?? [])
            .Select(c => new ExternalIdentifierV3
            {
                Identifier = c,
                ExternalIdentifierType = ExternalIdentifierTypeV3.securityOther,
                IdentifierLocator = SpdxConstants.CweLink(c)?.IsNullOrEmpty() == false ? [SpdxConstants.CweLink(c)!] : null
            });
        
        // One VulnerabilityV3 per call gathers CVE ids, aliases and CWEs for the whole package.
        var vulnerability = new VulnerabilityV3
        {
            SpdxId = GenerateSpdxId(typeof(VulnerabilityV3)),
            Name = $"Vulnerabilities for package {packageName}",
            CreationInfo = creationInfo.Id,
            ExternalIdentifier = securityExternalId.Union(aliases).Union(cwes).ToList()
        };

        AddRelationship(spdxPackage, vulnerability, SpdxRelationshipTypeV3.hasAssociatedVulnerability);
        
        securityElements.Add(vulnerability);
    }
    
    private string GenerateSpdxId(Type type)
    {
        // PackageV3 becomes "Package"; the first call yields "mdssc:Package-1" and the next
        // "mdssc:Package-2", shared by top-level and dependency packages.
        var typeName = type.Name.Replace("V3", "");
        if (elementTypeCounter.TryGetValue(typeName, out var value))
        {
            elementTypeCounter[typeName] = ++value;
        }
        else
        {
            elementTypeCounter[typeName] = 1;
            value = 1;
        }

        return $"mdssc:{typeName}-{value}";
    }
    
    private void InitializeDocument()
    {
        this.sbom = InstantiateCoreElement(new SbomV3()
        {
            SpdxId = GenerateSpdxId(typeof(SbomV3)),
            CreationInfo = creationInfo.Id,
            Element = [],
            RootElement = [],
        });
        
        // The document's roots and elements start with the SBOM only; Build appends the rest.
        spdxDocument = InstantiateCoreElement(new SpdxDocumentV3
        {
            SpdxId = GenerateSpdxId(typeof(SpdxDocumentV3)),
            CreationInfo = creationInfo.Id,
            RootElement = [sbom.SpdxId],
            Element = [sbom.SpdxId]
        });
    }

    private T InstantiateCoreElement<T>(T element) where T : ElementV3
    {
        coreElements.AddLast(element);
        return element;
    }
    
    private T InstantiateSoftwareElement<T>(T element) where T : SbomElementV3
    {
        softwareElements.Add(element);
        return element;
    }
    
    private static string FormatPackageKey(string packageName, string packageVersion, string packageEcosystem)
    {
        return packageName + packageVersion + packageEcosystem;
    }
    
    private void AddRelationship(SbomElementV3 from, SbomElementV3 to, SpdxRelationshipTypeV3 relationshipType)
    {
        // Relationships merge by type and source: a package depending on A then B ends with one
        // dependsOn relationship whose To is [A, B], and no new ID is generated for B.
        var existingRelationship = relationships.FirstOrDefault(r => 
            r.RelationshipType == relationshipType && r.From == from.SpdxId);
        
        if (existingRelationship != null)
        {
            existingRelationship.To.Add(to.SpdxId);
        }
        else
        {
            relationships.Add(new RelationshipV3
            {
                SpdxId = GenerateSpdxId(typeof(RelationshipV3)),
                From = from.SpdxId,
                To = [to.SpdxId],
                RelationshipType = relationshipType,
            });
        }
    }
    
    private void AddLicense(SbomElementV3 from, LicenseInfo toLicense)
    {
        relationships.Add(new RelationshipV3
        {
            SpdxId = GenerateSpdxId(typeof(RelationshipV3)),
            From = from.SpdxId,
            To = [SpdxConstants.LicenseLink(toLicense.Id)],
            RelationshipType = SpdxRelationshipTypeV3.hasConcludedLicense
        });
    }
}
