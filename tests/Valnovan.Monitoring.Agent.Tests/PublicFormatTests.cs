/*
 * Tests the public JSON format. A report whose reference is empty and whose next state holds one
 * executable gives a JSON node listing that executable as added. The reader function returned
 * alongside the node turns a server reply into logo requests, keeping only entries of a known type
 * that are complete.
 */
using System.Text.Json.Nodes;
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Services;

namespace Valnovan.Monitoring.Agent.Tests;

public class PublicFormatTests
{
    /// <summary>
    /// Formats against an empty reference, so /bin/tool with program "10" lands under "added".
    /// </summary>
    private static ReportMessage<ReferentialReport.ExpandedFrames> Message()
    {
        var next = new ReferentialReport
        {
            Execution = new() { Executables = new Dictionary<string, Executable> { ["/bin/tool"] = new() { Programs = new Dictionary<string, Program> { ["10"] = new() { Size = 16, Product = new() { Name = "Tool", Company = "Maker" } } }.AsRecord() } }.AsRecord() },
        };
        return new()
        {
            Referential = new PublicFormat().CreateReport(new ReferentialReport(), next),
            Activities = new ActivityReport(),
        };
    }

    [Fact]
    public void NodeOfAReportNamesWhatWasAdded()
    {
        var (node, _) = new PublicFormat().TryFormatNode(Message())!.Value;

        Assert.Equal("windows", (string?)node["os"]);
        var program = node["installedApps"]!["executables"]!["added"]!["/bin/tool"]!["programs"]!["10"]!;
        Assert.Equal(16ul, (ulong)program["size"]!);
        Assert.Equal("Maker", (string?)program["product"]!["company"]);
        // Program.File is not set, so the node has no "file" property, while the product fields
        // are carried over.
        Assert.Null(program["file"]);
        Assert.Empty(node["installedApps"]!["executables"]!["removed"]!.AsObject());
    }

    [Fact]
    public void ReplyKeepsKnownCompleteRequestsInOrderAndDropsTheRest()
    {
        var (_, read) = new PublicFormat().TryFormatNode(Message())!.Value;
        var reply = JsonNode.Parse("""
            {"requiredIcons": [
              {"type": "executable", "executable": "/bin/tool", "program": "10", "size": 48},
              {"type": "unknown", "executable": "/bin/tool"},
              {"type": "package", "family": "f"},
              "not an object",
              {"type": "installed_app", "target": "MACHINE32", "id": "{id}"},
              {"type": "packaged_app", "family": "f", "application": "App", "package": "p"}
            ]}
            """)!;

        // Kept, in reply order: the executable request with size 48, the installed_app with target
        // MACHINE32, and the packaged_app. Dropped: the unknown type, the package request that has
        // only a family, and the bare string.
        var logos = read(reply).Logos;

        Assert.Collection(logos,
            l => Assert.Equal((48u, "/bin/tool"), (((Model.ExecutionLogoRequest)l).Size!.Value, ((Model.ExecutionLogoRequest)l).Executable)),
            l => Assert.Equal(InstallationTarget.Machine32, ((Model.InstallationLogoRequest)l).Target),
            l => Assert.Equal("App", ((Model.ApplicationLogoRequest)l).Application));
        // A reply without "requiredIcons" gives no logo requests.
        Assert.Empty(read(JsonNode.Parse("""{"other": []}""")!).Logos);
    }
}
