/*
 * Builds an outgoing JSON payload that describes software changes and activity summaries, and
 * reads logo requests back out of a JSON node. CreateReport compares the next referential report
 * with the previous one to get expanded frames. TryFormatNode turns those frames into JSON through
 * a chain of GetNode overloads, each mapping one model type to a node. It pairs that node with a
 * factory that reads a "requiredIcons" array and dispatches each entry on its "type" string to a
 * builder for one kind of logo request. Create wraps the format in a ReportingHandler that holds
 * the given endpoint, resolver, settings and optional reference process.
 */
using System.Text.Json.Nodes;
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Reflection;

namespace Valnovan.Monitoring.Agent.Services;

public class PublicFormat : ReportingFormat<ReferentialReport.ExpandedFrames>
{
    public PublicFormat() : base("Public") { }

    /// <summary>
    /// The property returns a constant, and GetNode(message) writes it unchanged under "os".
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    protected string OperatingSystem => "windows";

    /// <summary>
    /// The frames are built by next against previous, so swapping the arguments changes which
    /// entries count as additions and which as removals.
    /// </summary>
    public override ReferentialReport.ExpandedFrames CreateReport(ReferentialReport previous, ReferentialReport next)
        => next.CreateExpandedFrames(previous);

    /// <summary>
    /// The tuple itself is never null here. The factory replaces a null TryGetInformation result
    /// with an empty ReportInformation, so callers of the factory always get a value.
    /// </summary>
    public override (JsonNode node, Func<JsonNode, ReportInformation> informationFactory)? TryFormatNode(ReportMessage<ReferentialReport.ExpandedFrames> message)
        => (GetNode(message), n => TryGetInformation(n) ?? new ReportInformation());

    public static IReportingHandler Create(IEndpointClient endpoint, ILogoResolver resolver, ReportingSettings settings, ProcessInformation? reference = default)
        => new ReportingHandler<ReferentialReport.ExpandedFrames>(new PublicFormat(), endpoint, resolver, reference) { Settings = settings };

    /// <summary>
    /// Top-level payload shape, with the referential frames under "installedApps" and the activity
    /// report under "activities".
    /// </summary>
    protected virtual JsonNode GetNode(ReportMessage<ReferentialReport.ExpandedFrames> message)
        => new JsonObject
        {
            ["os"] = OperatingSystem,
            ["installedApps"] = GetNode(message.Referential),
            ["activities"] = GetNode(message.Activities)
        };

    protected virtual JsonNode GetNode( ReferentialReport.ExpandedFrames referential)
    {
        // Each category passes the method group GetNode, which the compiler resolves to the
        // overload matching the frame's element type T.
        var node = new JsonObject
        {
            ["packageManager"] = GetNode(referential.Packaging, GetNode),
            ["executables"] = GetNode(referential.Execution, GetNode),
            ["commandLineTools"] = GetNode(referential.Commanding, GetNode)
        };

        // "standalone" is written only on Windows. Elsewhere the key is absent rather than present
        // with an empty value.
        if(System.OperatingSystem.IsWindows())
            node["standalone"] = GetNode(referential.Installation, GetNode);

        return node;
    }

    /// <summary>
    /// The same converter is applied to each of the three partitions of a frame, so every category
    /// gets identical "added", "updated" and "removed" keys.
    /// </summary>
    protected virtual JsonNode GetNode<T>(ExpandedFrame<T> frame, Func<T, JsonNode> state)
        => new JsonObject
        {
            ["added"] = state(frame.Additions),
            ["updated"] =  state(frame.Updates),
            ["removed"] = state(frame.Removals)
        };

    protected virtual JsonNode GetNode(InstallationReport installation)
    {
        // This check repeats the platform test so that the overload returns an empty object when
        // called directly on another platform.
        if (!System.OperatingSystem.IsWindows()) return new JsonObject();

        return new JsonObject { 
            ["machine64"] = GetNode(installation.Machine64), 
            ["machine32"] = GetNode(installation.Machine32), 
            ["user"] = GetNode(installation.User) };
    }

    /// <summary>
    /// Each installation becomes a property named by its key. The JsonObject constructor throws if
    /// two entries share a key.
    /// </summary>
    protected virtual JsonNode GetNode(InstallationRegister register)
        => new JsonObject(register.Installations.Select(i => KeyValuePair.Create(i.Key, GetNode(i.Value))));

    protected virtual JsonNode GetNode(Installation installation)
        => new JsonObject {
            ["date"] = installation.Date,
            ["description"] = GetNode(installation.Description) };
    
    /// <summary>
    /// Each optional field is written only when it is non-null, so a missing value yields an absent
    /// property rather than a JSON null.
    /// </summary>
    protected virtual JsonNode GetNode(InstallationDescription description)
    {
        var node = new JsonObject();

        if(description.Name != default)
            node["name"] = description.Name;

        if(description.Version is not default(string))
            node["version"] = description.Version;
        
        if(description.Publisher is not default(string))
            node["publisher"] = description.Publisher;
        
        return node;
    }

    protected virtual JsonNode GetNode(PackagingReport packaging)
        => new JsonObject(packaging.Families.Select(f => KeyValuePair.Create(f.Key, GetNode(f.Value))));

    /// <summary>
    /// "packages" and "applications" are both keyed objects built the same way. "publisher" appears
    /// only when the family has one.
    /// </summary>
    protected virtual JsonNode GetNode(PackageFamily family)
    {
        var node = new JsonObject
        {
            ["name"] = family.Name,
            ["packages"] = new JsonObject(family.Packages.Select(p => KeyValuePair.Create(p.Key, GetNode(p.Value)))),
            ["applications"] = new JsonObject(family.Applications.Select(a => KeyValuePair.Create(a.Key, GetNode(a.Value))))
        };
        
        if(family.Publisher is not default(string))
            node["publisher"] = family.Publisher;
        
        return node;
    }

    /// <summary>
    /// Version is stored as its string form. "resource" is added only when it is non-null.
    /// </summary>
    protected virtual JsonNode GetNode(Package package)
    {
        var node = new JsonObject
        {
            ["version"] = package.Version.ToString(),
            ["architecture"] = package.Architecture,
            ["date"] = package.Date,
            ["description"] = GetNode(package.Description)
        };

        if (package.Resource is not default(string))
            node["resource"] = package.Resource;

        return node;
    }

    protected virtual JsonNode GetNode(PackageDescription description)
    {
        var node = new JsonObject();

        if(description.Name is not default(string))
            node["name"] = description.Name;

        if(description.Description is not default(string))
            node["description"] = description.Description;

        if(description.Publisher is not default(string))
            node["publisher"] = description.Publisher;
        
        return node;
    }

    protected virtual JsonNode GetNode(Application application)
        => new JsonObject { ["packages"] = new JsonObject(application.Packages.Select(p => KeyValuePair.Create(p.Key, GetNode(p.Value)))) };
    
    protected virtual JsonNode GetNode(ApplicationDescription description)
    {
        var node = new JsonObject();

        if(description.Name is not default(string))
            node["name"] = description.Name;

        if(description.Description is not default(string))
            node["description"] = description.Description;
        
        return node;
    }
    
    protected virtual JsonNode GetNode(ExecutionReport execution)
        => new JsonObject(execution.Executables.Select(e => KeyValuePair.Create(e.Key, GetNode(e.Value))));

    protected virtual JsonNode GetNode(Executable executable)
        => new JsonObject { ["programs"] = new JsonObject(executable.Programs.Select(p => KeyValuePair.Create(p.Key, GetNode(p.Value)))) };

    /// <summary>
    /// "size" is always written. "file" and "product" are each added only when present, and both
    /// use the ProgramDescription overload.
    /// </summary>
    protected virtual JsonNode GetNode(Program program)
    {
        var node = new JsonObject { ["size"] = program.Size };

        if(program.File is { } f)
            node["file"] = GetNode(f);
        
        if(program.Product is { } p)
            node["product"] = GetNode(p);

        return node;
    }

    protected virtual JsonNode GetNode(ProgramDescription description)
    {
        var node = new JsonObject();

        if(description.Name is not default(string))
            node["name"] = description.Name;

        // Version is tested by pattern, so a null version is skipped and a present one is written
        // through ToString.
        if(description.Version is { } version)
            node["version"] = version.ToString();

        if(description.Release is not default(string))
            node["release"] = description.Release;

        if(description.Company is not default(string))
            node["company"] = description.Company;

        return node;
    }

    /// <summary>
    /// Each command value is converted straight to a JsonNode, so the command report keeps its keys
    /// and values without further nesting.
    /// </summary>
    protected virtual JsonNode GetNode(CommandingReport commanding)
        => new JsonObject(commanding.Commands.Select(c => KeyValuePair.Create(c.Key, (JsonNode)c.Value)));

    protected virtual JsonNode GetNode(ActivityReport activities)
        => new JsonObject(activities.Summaries.Select(s => KeyValuePair.Create(s.Key, GetNode(s.Value))));

    /// <summary>
    /// Commands, execution subjects and packaging subjects become arrays in source order.
    /// Aggregates become an object keyed by the lowercased observation name.
    /// </summary>
    protected virtual JsonNode GetNode(ActivitySummary summary)
        => new JsonObject
        {
            ["commands"] = new JsonArray(summary.Commands.Select(c => (JsonNode)c).ToArray()),
            ["execution"] = new JsonArray(summary.Execution.Select(e => GetNode(e)).ToArray()),
            ["packaging"] = new JsonArray(summary.Packaging.Select(p => GetNode(p)).ToArray()),
            ["aggregates"] = new JsonObject(summary.Aggregates.Select(a => KeyValuePair.Create(GetPropertyName(a.Key), GetNode(a.Value)))),
        };
    
    protected virtual JsonNode GetNode(ExecutionSubject subject)
        => new JsonObject
        {
            ["executable"] = subject.Executable,
            ["program"] = subject.Program
        };
    
    protected virtual JsonNode GetNode(PackagingSubject subject)
        => new JsonObject
        {
            ["family"] = subject.Family,
            ["package"] = subject.Package,
            ["application"] = subject.Application
        };

    /// <summary>
    /// Lowercasing uses the invariant culture, so the property name does not depend on the
    /// machine's locale.
    /// </summary>
    protected virtual string GetPropertyName(ActivityObservation observation)
        => observation.ToString().ToLowerInvariant();

    /// <summary>
    /// Extent uses the constant "c" TimeSpan format, so 90 minutes is written as "01:30:00" and 1
    /// day 2 hours as "1.02:00:00".
    /// </summary>
    protected virtual JsonNode GetNode(ActivityAggregate aggregate)
        => new JsonObject
        {
            ["earliest"] = aggregate.Earliest,
            ["latest"] = aggregate.Latest,
            ["extent"] = aggregate.Extent.ToString("c"),
            ["actors"] = aggregate.Actors,
            ["sections"] = aggregate.Sections
        };

    /// <summary>
    /// Returns null when the node is not an object or lacks a "requiredIcons" array. Entries that
    /// yield no request are dropped, so a list of three icons with one malformed entry produces two
    /// logos.
    /// </summary>
    protected virtual ReportInformation? TryGetInformation(JsonNode node)
    {
        if (node is not JsonObject obj || obj["requiredIcons"] is not JsonArray icons)
            return default;

        var logos = icons.Select(i => (i, request: TryGetLogoRequest(i)))
            .Where(a => a.request is not default(Model.LogoRequest))
            .Select(a => a.request!)
            .ToList();
        
        return new ReportInformation { Logos = logos.AsRecord() };
    }

    protected virtual Model.LogoRequest? TryGetLogoRequest(JsonNode node)
    {
        if (node is not JsonObject obj) 
            return default;

        // The match is case-sensitive on the exact strings. A missing "type" casts to null and
        // falls to the discard arm, while a non-string value makes the string cast throw.
        return (string?)obj["type"] switch
        {
           "package" => TryGetPackageLogoRequest(obj),
           "packaged_app" => TryGetApplicationLogoRequest(obj),
           "executable" => TryGetExecutionLogoRequest(obj),
           "installed_app" => TryGetInstallationLogoRequest(obj),
            _ => default
        };
    }

    /// <summary>
    /// Both "family" and "package" are required, and a missing one rejects the entry. "size" is
    /// optional and stays null when absent.
    /// </summary>
    protected virtual Model.PackageLogoRequest? TryGetPackageLogoRequest(JsonObject @object)
    {
        if ((string?)@object["family"] is not string family)
            return default;
        
        if ((string?)@object["package"] is not string package)
            return default;
        
        var size = (uint?)@object["size"];

        return new Model.PackageLogoRequest
        {
            Family = family,
            Package = package,
            Size = size
        };
    }

    /// <summary>
    /// All three identifiers are required, so an application request needs its family, application
    /// and package names together.
    /// </summary>
    protected virtual Model.ApplicationLogoRequest? TryGetApplicationLogoRequest(JsonObject @object)
    {
        if ((string?)@object["family"] is not string family)
            return default;

        if ((string?)@object["application"] is not string application)
            return default;

        if ((string?)@object["package"] is not string package)
            return default;
        
        var size = (uint?)@object["size"];

        return new Model.ApplicationLogoRequest
        {
            Family = family,
            Application = application,
            Package = package,
            Size = size
        };
    }

    /// <summary>
    /// "executable" and "program" are required. "size" stays null when absent.
    /// </summary>
    protected virtual Model.ExecutionLogoRequest? TryGetExecutionLogoRequest(JsonObject @object)
    {
        if ((string?)@object["executable"] is not string executable)
            return default;

        if ((string?)@object["program"] is not string program)
            return default;
        
        
        var size = (uint?)@object["size"];

        return new Model.ExecutionLogoRequest
        {
            Executable = executable,
            Program = program,
            Size = size
        };
    }

    protected virtual Model.InstallationLogoRequest? TryGetInstallationLogoRequest(JsonObject @object)
    {
        // The target is parsed with ignoreCase set to true, so any letter case of a member name is
        // accepted. Enum.TryParse also accepts a numeric string such as "1". An unparsable target
        // rejects the entry before "id" is read.
        if ((string?)@object["target"] is not string t || !Enum.TryParse<InstallationTarget>(t, true, out var target))
            return default;

        if ((string?)@object["id"] is not string id)
            return default;
        
        var size = (uint?)@object["size"];

        return new Model.InstallationLogoRequest
        {
            Target = target,
            Id = id,
            Size = size
        };
    }
}
