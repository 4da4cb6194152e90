/*
 * Turns the difference between two referential snapshots into a JSON document, and reads logo
 * requests back out of a JSON node. CreateReport builds the ExpandedFrames from the next snapshot
 * relative to the previous one. TryFormatNode then serializes the message through a chain of
 * GetNode overloads: the top-level object, then the four referential categories, each split into
 * added, updated and removed, and then the per-type objects. It also returns a callback that turns
 * a node's "requiredIcons" array into LogoRequest records. Every overload is virtual, so a
 * subclass can reshape one part of the output without touching the rest.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using System.Text.Json.Nodes;

using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Model;
using static Valnovan.Monitoring.Agent.Model.ReferentialReport;
using Valnovan.Monitoring.Agent.Reflection;

namespace Valnovan.Monitoring.Agent.Services
{
    /// <summary>
    /// Fixes the report type to ExpandedFrames and registers the format with the base class under
    /// the name "Public".
    /// </summary>
    public class PublicFormat : ReportingFormat<ExpandedFrames>
    {
        public PublicFormat() : base("Public") { }

        /// <summary>
        /// Delegates to the next snapshot, which computes the frames against previous; previous may
        /// be null and is handed over unchanged.
        /// </summary>
        public override ExpandedFrames CreateReport(ReferentialReport? previous, ReferentialReport next)
        {
            return next.CreateExpandedFrames(previous);
        }

        /// <summary>
        /// Always returns a value despite the nullable return type. The callback replaces a null
        /// from TryGetInformation with an empty ReportInformation, so callers never receive null
        /// from it.
        /// </summary>
        public override (JsonNode, Func<JsonNode, ReportInformation>)? TryFormatNode(ReportMessage<ExpandedFrames> message)
        {
            var node = GetNode(message);

            return (node, n => TryGetInformation(n) ?? new ReportInformation());
        }

        /// <summary>
        /// Settings is assigned in an object initializer after the handler is constructed;
        /// reference is optional and defaults to null.
        /// </summary>
        public static IReportingHandler Create(IEndpointClient endpoint, ILogoResolver resolver, ReportingSettings settings, ProcessInformation? reference = null) => new ReportingHandler<ExpandedFrames>(new PublicFormat(), endpoint, resolver, reference)
        {
            Settings = settings
        };

        /// <summary>
        /// Top-level shape: "os" is always the literal "windows", while the referential and
        /// activity sections are built by the overloads below.
        /// </summary>
        protected virtual JsonNode GetNode(ReportMessage<ExpandedFrames> message) => new JsonObject
        {
            { "os", "windows" },
            { "installedApps", GetNode(message.Referential) },
            { "activities", GetNode(message.Activities) },
        };

        /// <summary>
        /// Each category passes the GetNode method group, and overload resolution picks the
        /// converter that matches that frame's type argument.
        /// </summary>
        protected virtual JsonNode GetNode(ExpandedFrames referential) => new JsonObject
        {
            { "standalone", GetNode(referential.Installation, GetNode) },
            { "packageManager", GetNode(referential.Packaging, GetNode) },
            { "executables", GetNode(referential.Execution, GetNode) },
            { "commandLineTools", GetNode(referential.Commanding, GetNode) },
        };

        /// <summary>
        /// The same converter is applied to Additions, Updates and Removals, so the three
        /// properties of a frame always share one shape.
        /// </summary>
        protected virtual JsonNode GetNode<T>(ExpandedFrame<T> frame, Func<T, JsonNode> state) => new JsonObject
        {
            { "added", state(frame.Additions) },
            { "updated", state(frame.Updates) },
            { "removed", state(frame.Removals) },
        };

        #region Installations

        /// <summary>
        /// Installations are grouped into three scopes: 64-bit machine, 32-bit machine and
        /// per-user.
        /// </summary>
        protected virtual JsonNode GetNode(InstallationReport installation) => new JsonObject
        {
            { "machine64", GetNode(installation.Machine64) },
            { "machine32", GetNode(installation.Machine32) },
            { "user", GetNode(installation.User) },
        };

        /// <summary>
        /// Each register entry becomes a property named by its key, and the property value is the
        /// installation converted by GetNode.
        /// </summary>
        protected virtual JsonNode GetNode(InstallationRegister register) => new JsonObject(register.Installations.Select(i => KeyValuePair.Create(i.Key, GetNode(i.Value))));

        protected virtual JsonNode GetNode(Installation installation) => new JsonObject
        {
            { "date", installation.Date },
            { "description", GetNode(installation.Description) },
        };

        /// <summary>
        /// Fields are added only when non-null, so a missing value is left out rather than written
        /// as JSON null. For example, Name "Tool" with a null Version and Publisher yields
        /// {"name":"Tool"}.
        /// </summary>
        protected virtual JsonNode GetNode(InstallationDescription description)
        {
            var node = new JsonObject();

            if (description.Name is string name)
            {
                node["name"] = name;
            }

            if (description.Version is string version)
            {
                node["version"] = version;
            }

            if (description.Publisher is string publisher)
            {
                node["publisher"] = publisher;
            }

            return node;
        }

        #endregion

        #region Packages

        /// <summary>
        /// Families are keyed by their register key, and each family nests its packages and
        /// applications as keyed objects of their own.
        /// </summary>
        protected virtual JsonNode GetNode(PackagingReport packaging) => new JsonObject(packaging.Families.Select(f => KeyValuePair.Create(f.Key, GetNode(f.Value))));

        protected virtual JsonNode GetNode(PackageFamily family) => new JsonObject
        {
            { "name", family.Name },
            { "publisher", family.Publisher },
            { "packages", new JsonObject(family.Packages.Select(p => KeyValuePair.Create(p.Key, GetNode(p.Value)))) },
            { "applications", new JsonObject(family.Applications.Select(a => KeyValuePair.Create(a.Key, GetNode(a.Value)))) },
        };

        /// <summary>
        /// Version, architecture, date and description are always written; resource is appended
        /// only when it is non-null.
        /// </summary>
        protected virtual JsonNode GetNode(Package package)
        {
            var node = new JsonObject
            {
                { "version", package.Version.ToString() },
                { "architecture", package.Architecture },
                { "date", package.Date },
                { "description", GetNode(package.Description) },
            };

            if (package.Resource is string resource)
            {
                node["resource"] = resource;
            }

            return node;
        }

        protected virtual JsonNode GetNode(PackageDescription description)
        {
            var node = new JsonObject();

            if (description.Name is string name)
            {
                node["name"] = name;
            }

            // The trailing underscore keeps the pattern variable from clashing with the parameter
            // named description.
            if (description.Description is string description_)
            {
                node["description"] = description_;
            }

            if (description.Publisher is string publisher)
            {
                node["publisher"] = publisher;
            }

            return node;
        }

        /// <summary>
        /// An application node carries only its keyed packages, each converted by the Package
        /// overload.
        /// </summary>
        protected virtual JsonNode GetNode(Model.Application application) => new JsonObject
        {
            { "packages", new JsonObject(application.Packages.Select(p => KeyValuePair.Create(p.Key, GetNode(p.Value)))) },
        };

        /// <summary>
        /// Follows the same rule: name and description appear only when non-null, so an empty
        /// description yields {}.
        /// </summary>
        protected virtual JsonNode GetNode(ApplicationDescription description)
        {
            var node = new JsonObject();

            if (description.Name is string name)
            {
                node["name"] = name;
            }

            if (description.Description is string description_)
            {
                node["description"] = description_;
            }

            return node;
        }

        #endregion

        #region Executables

        /// <summary>
        /// Executables are keyed by their register key, and each one nests its programs, keyed the
        /// same way.
        /// </summary>
        protected virtual JsonNode GetNode(ExecutionReport execution) => new JsonObject(execution.Executables.Select(e => KeyValuePair.Create(e.Key, GetNode(e.Value))));

        protected virtual JsonNode GetNode(Executable executable) => new JsonObject
        {
            { "programs", new JsonObject(executable.Programs.Select(p => KeyValuePair.Create(p.Key, GetNode(p.Value)))) },
        };

        /// <summary>
        /// Size is always present. File and product details are nested only when present, so a
        /// program with neither becomes just {"size":…}.
        /// </summary>
        protected virtual JsonNode GetNode(Model.Program program)
        {
            var node = new JsonObject
            {
                { "size", program.Size },
            };

            if (program.File is ProgramDescription file)
            {
                node["file"] = GetNode(file);
            }

            if (program.Product is ProgramDescription product)
            {
                node["product"] = GetNode(product);
            }

            return node;
        }

        protected virtual JsonNode GetNode(ProgramDescription description)
        {
            var node = new JsonObject();

            if (description.Name is string name)
            {
                node["name"] = name;
            }

            // Version.ToString prints only the components that are defined, so new Version(1, 2)
            // is written as "1.2".
            if (description.Version is Version version)
            {
                node["version"] = version.ToString();
            }

            if (description.Release is string release)
            {
                node["release"] = release;
            }

            if (description.Company is string company)
            {
                node["company"] = company;
            }

            return node;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Command values are cast straight to JsonNode, so each command becomes a plain value
        /// rather than a nested object.
        /// </summary>
        protected virtual JsonNode GetNode(CommandingReport commanding) => new JsonObject(commanding.Commands.Select(c => KeyValuePair.Create(c.Key, (JsonNode)c.Value)));

        #endregion

        #region Activity

        /// <summary>
        /// Summaries are keyed by their register key, and each one is converted by the
        /// ActivitySummary overload.
        /// </summary>
        protected virtual JsonNode GetNode(ActivityReport activities) => new JsonObject(activities.Summaries.Select(s => KeyValuePair.Create(s.Key, GetNode(s.Value))));

        /// <summary>
        /// Commands, execution and packaging keep their order as arrays. Aggregates become an
        /// object whose property names come from GetPropertyName.
        /// </summary>
        protected virtual JsonNode GetNode(ActivitySummary summary) => new JsonObject
        {
            { "commands", new JsonArray(summary.Commands.Select(c => (JsonNode)c).ToArray()) },
            { "execution", new JsonArray(summary.Execution.Select(e => GetNode(e)).ToArray()) },
            { "packaging", new JsonArray(summary.Packaging.Select(p => GetNode(p)).ToArray()) },
            { "aggregates", new JsonObject(summary.Aggregates.Select(a => KeyValuePair.Create(GetPropertyName(a.Key), GetNode(a.Value)))) },
        };

        protected virtual JsonNode GetNode(ExecutionSubject subject) => new JsonObject
        {
            { "executable", subject.Executable },
            { "program", subject.Program },
        };

        protected virtual JsonNode GetNode(PackagingSubject subject) => new JsonObject
        {
            { "family", subject.Family },
            { "package", subject.Package },
            { "application", subject.Application },
        };

        /// <summary>
        /// Uses the enum value's name lowercased with invariant culture, so the result does not
        /// depend on the machine's locale. For example, a member named FirstSeen becomes
        /// "firstseen".
        /// </summary>
        protected virtual string GetPropertyName(ActivityObservation observation) => observation.ToString().ToLowerInvariant();

        /// <summary>
        /// The "c" format yields [-][d.]hh:mm:ss[.fffffff]. For example, 1 day 2 hours becomes
        /// "1.02:00:00", and 90 seconds becomes "00:01:30".
        /// </summary>
        protected virtual JsonNode GetNode(ActivityAggregate aggregate) => new JsonObject
        {
            { "earliest", aggregate.Earliest },
            { "latest", aggregate.Latest },
            { "extent", aggregate.Extent.ToString("c") },
            { "actors", aggregate.Actors },
            { "sections", aggregate.Sections },
        };

        #endregion

        #region Logos

        /// <summary>
        /// Returns null when the node is not an object or when "requiredIcons" is missing or not an
        /// array. Icons that cannot be parsed are dropped rather than failing the whole list: three
        /// icons, one with an unknown type, give two logos. The list is materialized before
        /// AsRecord wraps it.
        /// </summary>
        protected virtual ReportInformation? TryGetInformation(JsonNode node)
        {
            if (node is not JsonObject obj ||
                obj["requiredIcons"] is not JsonArray icons)
            {
                return null;
            }

            var logos = icons
                .Select(i => new { i, r = TryGetLogoRequest(i) })
                .Where(a => a.r != null)
                .Select(a => a.r!);

            return new ReportInformation
            {
                Logos = logos.ToList().AsRecord(),
            };
        }

        /// <summary>
        /// Dispatches on the string in "type". A non-object entry, a missing type or an
        /// unrecognised type all yield null, and the caller then filters that entry out.
        /// </summary>
        protected virtual LogoRequest? TryGetLogoRequest(JsonNode node)
        {
            return node is JsonObject obj ? (string?)obj["type"] switch
            {
                "package" => TryGetPackageLogoRequest(obj),
                "packaged_app" => TryGetApplicationLogoRequest(obj),
                "executable" => TryGetExecutionLogoRequest(obj),
                "installed_app" => TryGetInstallationLogoRequest(obj),
                _ => null,
            } : null;
        }

        /// <summary>
        /// Family and package are both required; size is optional and stays null when the property
        /// is absent.
        /// </summary>
        protected virtual PackageLogoRequest? TryGetPackageLogoRequest(JsonObject @object)
        {
            if ((string?)@object["family"] is not string family ||
                (string?)@object["package"] is not string pkg)
            {
                return null;
            }

            return new PackageLogoRequest
            {
                Family = family,
                Package = pkg,
                Size = (uint?)@object["size"],
            };
        }

        /// <summary>
        /// All three identifiers (family, application and package) must be present, or no request
        /// is produced.
        /// </summary>
        protected virtual ApplicationLogoRequest? TryGetApplicationLogoRequest(JsonObject @object)
        {
            if ((string?)@object["family"] is not string family ||
                (string?)@object["application"] is not string application ||
                (string?)@object["package"] is not string pkg)
            {
                return null;
            }

            return new ApplicationLogoRequest
            {
                Family = family,
                Application = application,
                Package = pkg,
                Size = (uint?)@object["size"],
            };
        }

        /// <summary>
        /// Both executable and program are required; size is optional.
        /// </summary>
        protected virtual ExecutionLogoRequest? TryGetExecutionLogoRequest(JsonObject @object)
        {
            if ((string?)@object["executable"] is not string executable ||
                (string?)@object["program"] is not string program)
            {
                return null;
            }

            return new ExecutionLogoRequest
            {
                Executable = executable,
                Program = program,
                Size = (uint?)@object["size"],
            };
        }

        /// <summary>
        /// The target is parsed case-insensitively into InstallationTarget. Enum.TryParse also
        /// accepts numeric strings, so "5" parses even when no member has that value. A missing id
        /// rejects the request.
        /// </summary>
        protected virtual InstallationLogoRequest? TryGetInstallationLogoRequest(JsonObject @object)
        {
            if ((string?)@object["target"] is not string targetText ||
                !Enum.TryParse(targetText, ignoreCase: true, out InstallationTarget target) ||
                (string?)@object["id"] is not string id)
            {
                return null;
            }

            return new InstallationLogoRequest
            {
                Target = target,
                Id = id,
                Size = (uint?)@object["size"],
            };
        }

        #endregion
    }
}
