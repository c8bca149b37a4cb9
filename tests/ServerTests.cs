/*
 * Integration tests that start the built server DLL as a child process through the dotnet host.
 * They write newline-separated JSON-RPC requests to its stdin and parse each stdout line as one
 * JSON reply. Every test goes through Run, which sends a whole batch, closes stdin and then reads
 * all output, so replies are matched to requests by position. Request and ToolRequest build the
 * request lines, and Text pulls the first text item out of a tool result. ResourceLines is shared
 * by both resource tests and fixes the expected URI order plus one line each resource's markdown
 * must contain.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace TorreLin.Backend.Sdk.Mcp.Tests;

/// <summary>
/// Drives the built server as clients do: request lines on stdin, one reply a line on stdout.
/// </summary>
public class ServerTests
{
    /// <summary>
    /// Starts the server, writes the lines, closes stdin and parses each reply line.
    /// </summary>
    private static List<JsonNode> Run(params string[] lines)
    {
        // The server assembly is expected beside the test assembly. The path is wrapped in quotes
        // in the argument string so a directory with spaces stays one argument.
        var dll = Path.Combine(AppContext.BaseDirectory, "TorreLin.Backend.Sdk.Mcp.dll");
        var start = new ProcessStartInfo("dotnet", $"\"{dll}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using var process = Process.Start(start)!;
        // stderr is drained asynchronously before anything is written. If the server filled the
        // stderr pipe while this thread blocks on stdout, the two processes would wait on each
        // other.
        var diagnostics = process.StandardError.ReadToEndAsync();
        foreach (var line in lines) process.StandardInput.WriteLine(line);
        // Closing stdin marks the end of input. ReadToEnd below returns only once the server
        // closes stdout, so without this the test would hang.
        process.StandardInput.Close();
        // Reading stdout to the end before WaitForExit keeps a full stdout pipe from blocking the
        // server's exit.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // The stderr text is never inspected; the wait just lets the read finish before the
        // process is disposed.
        diagnostics.Wait();
        // RemoveEmptyEntries drops the empty piece after the final newline. A stray '\r' from a
        // CRLF ending is JSON whitespace, so parsing still works, and any non-JSON line throws and
        // fails the test.
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => JsonNode.Parse(l)!).ToList();
    }

    private static string Request(object id, string method, object? @params = null) =>
        JsonSerializer.Serialize(new { jsonrpc = "2.0", id, method, @params });

    private static string ToolRequest(object id, string name, object arguments) =>
        Request(id, "tools/call", new { name, arguments });

    /// <summary>
    /// Only valid on a success reply; an error reply has no "result", so the null-forgiving chain
    /// throws.
    /// </summary>
    private static string Text(JsonNode reply) => reply["result"]!["content"]![0]!["text"]!.GetValue<string>();

    [Fact]
    public void Initialize_AnnouncesProtocolCapabilitiesAndName()
    {
        // Single also asserts that the request produced exactly one reply line.
        var result = Run(Request(1, "initialize")).Single()["result"]!;

        Assert.Equal("2024-11-05", result["protocolVersion"]!.GetValue<string>());
        Assert.NotNull(result["capabilities"]!["tools"]);
        Assert.NotNull(result["capabilities"]!["resources"]);
        Assert.Equal("torrelin-backend-sdk", result["serverInfo"]!["name"]!.GetValue<string>());
    }

    [Fact]
    public void ToolsList_GivesTheFourToolsWithSchemas()
    {
        var tools = Run(Request(1, "tools/list")).Single()["result"]!["tools"]!.AsArray();

        // Assert.Equal compares the sequences element by element, so this checks the listing order
        // as well as the names.
        Assert.Equal(
            new[] { "torrelin_sdk_search", "torrelin_sdk_get_class", "torrelin_sdk_get_example", "torrelin_sdk_list_classes" },
            tools.Select(t => t!["name"]!.GetValue<string>()));
        Assert.Equal("query", tools[0]!["inputSchema"]!["required"]![0]!.GetValue<string>());
        Assert.NotNull(tools[0]!["inputSchema"]!["properties"]!["query"]);
        Assert.NotNull(tools[1]!["inputSchema"]!["properties"]!["className"]);
        Assert.NotNull(tools[2]!["inputSchema"]!["properties"]!["useCase"]);
        // The list-classes tool takes no arguments, so only its schema type is checked.
        Assert.Equal("object", tools[3]!["inputSchema"]!["type"]!.GetValue<string>());
    }

    /// <summary>
    /// The seven resources in catalog order, each with a line its markdown holds.
    /// </summary>
    private static readonly Dictionary<string, string> ResourceLines = new()
    {
        ["torrelin-sdk://quick-start"] = "# TORRELIN Backend SDK - Quick Start",
        ["torrelin-sdk://api/controller-base"] = "# OdooPluginControllerBase",
        ["torrelin-sdk://api/plugin-controller"] = "# IOdooPluginController",
        ["torrelin-sdk://api/user-service"] = "# IOdooUserService",
        ["torrelin-sdk://api/metadata"] = "# OdooPluginMetadata",
        ["torrelin-sdk://best-practices"] = "1. Always use [Authorize",
        ["torrelin-sdk://examples"] = "## BASIC-GET-ENDPOINT"
    };

    [Fact]
    public void ResourcesList_GivesTheSevenResources()
    {
        var resources = Run(Request(1, "resources/list")).Single()["result"]!["resources"]!.AsArray();

        // Keys are compared in the initializer's enumeration order against the order the server
        // lists them.
        Assert.Equal(ResourceLines.Keys, resources.Select(r => r!["uri"]!.GetValue<string>()));
        Assert.All(resources, r => Assert.Equal("text/markdown", r!["mimeType"]!.GetValue<string>()));
    }

    [Fact]
    public void ResourcesRead_GivesEachResourceAsMarkdown()
    {
        var uris = ResourceLines.Keys.ToArray();
        // Each request's id is its index, and replies[i] is read as the answer to uris[i].
        var replies = Run(uris.Select((uri, i) => Request(i, "resources/read", new { uri })).ToArray());

        for (var i = 0; i < uris.Length; i++)
        {
            var content = replies[i]["result"]!["contents"]![0]!;
            Assert.Equal(uris[i], content["uri"]!.GetValue<string>());
            Assert.Contains(ResourceLines[uris[i]], content["text"]!.GetValue<string>());
        }
    }

    [Fact]
    public void Search_FindsClassesMembersExamplesAndPractices()
    {
        var replies = Run(
            ToolRequest(1, "torrelin_sdk_search", new { query = "METADATA" }),
            ToolRequest(2, "torrelin_sdk_search", new { query = "current" }),
            ToolRequest(3, "torrelin_sdk_search", new { query = "error" }));

        // The upper-case query still finds the Metadata class and a member of another class, so
        // matching ignores case and covers member names.
        Assert.Contains("## OdooPluginMetadata (Record (C# 9+))", Text(replies[0]));
        Assert.Contains("## IOdooPluginController.Metadata\n**Type:** `OdooPluginMetadata`", Text(replies[0]));
        // "current" is only part of the member name GetCurrentUserApiKey, so substring matches
        // count.
        Assert.Contains("## IOdooUserService.GetCurrentUserApiKey()\n**Returns:** `string`", Text(replies[1]));
        Assert.Contains("## Example: error-handling", Text(replies[2]));
        Assert.Contains("**Best Practice:** Implement proper error handling", Text(replies[2]));
    }

    [Fact]
    public void GetClass_GivesTheWholeClassPage()
    {
        var replies = Run(
            ToolRequest(1, "torrelin_sdk_get_class", new { className = "OdooPluginControllerBase" }),
            ToolRequest(2, "torrelin_sdk_get_class", new { className = "IOdooUserService" }));
        var page = Text(replies[0]);

        Assert.StartsWith("# OdooPluginControllerBase\n", page);
        Assert.Contains("**Namespace:** `TORRELIN.Backend.SDK.Server`", page);
        Assert.Contains("**Type:** Abstract Class", page);
        Assert.Contains("**Inherits:** ControllerBase, IOdooPluginController", page);
        // The page text uses '\n' line breaks, so these multi-line expectations depend on that
        // exact layout.
        Assert.Contains("## Constructor\n```csharp\nprotected OdooPluginControllerBase(IOdooUserService odooService)", page);
        Assert.Contains("### OdooService\n- **Type:** `IOdooUserService`\n- **Access:** protected", page);
        Assert.Contains("- **Signature:** `protected string GetUserApiKey()`", page);
        Assert.Contains("## Example Usage\n```csharp\n[Route(\"api/example\")]", page);
        Assert.Contains("**Exceptions:**\n- UnauthorizedAccessException", Text(replies[1]));
    }

    [Fact]
    public void GetExample_MatchesExactAndPartialUseCases()
    {
        var replies = Run(
            ToolRequest(1, "torrelin_sdk_get_example", new { useCase = "Error-Handling" }),
            ToolRequest(2, "torrelin_sdk_get_example", new { useCase = "injection" }));

        // "Error-Handling" finds error-handling regardless of case, and "injection" finds
        // dependency-injection by partial match.
        Assert.StartsWith("# Example: error-handling\n\n```csharp\n[HttpGet(\"protected-data\")]", Text(replies[0]));
        Assert.StartsWith("# Example: dependency-injection\n", Text(replies[1]));
    }

    [Fact]
    public void ListClasses_GivesSortedClassesWithFirstSentence()
    {
        // An empty anonymous object sends "arguments": {}.
        var text = Text(Run(ToolRequest(1, "torrelin_sdk_list_classes", new { })).Single());

        // The four classes must appear in this alphabetical order, each followed by the first
        // sentence of its description. The record's text after the colon is left unchecked.
        Assert.Contains(
            "- **IOdooPluginController** (Interface): Contract interface for plugin controller discovery and registration by the TORRELIN Backend Server\n"
            + "- **IOdooUserService** (Interface): Service interface providing access to authenticated Odoo user context and authentication information\n"
            + "- **OdooPluginControllerBase** (Abstract Class): Base class for all Odoo plugin controllers\n"
            + "- **OdooPluginMetadata** (Record (C# 9+)): ",
            text);
    }

    [Fact]
    public void Search_CapsAtEightAndSaysWhenNothingMatches()
    {
        var replies = Run(
            ToolRequest(1, "torrelin_sdk_search", new { query = "o" }),
            ToolRequest(2, "torrelin_sdk_search", new { query = "zebra" }));

        // A one-letter query matches more than eight entries, so the count reported is the cap.
        Assert.Contains("Found 8 result(s)", Text(replies[0]));
        Assert.StartsWith("No results found for 'zebra'.", Text(replies[1]));
    }

    [Fact]
    public void BlankOrMissingArguments_AskForThem()
    {
        var replies = Run(
            ToolRequest(1, "torrelin_sdk_search", new { query = "  " }),
            ToolRequest(2, "torrelin_sdk_get_class", new { }),
            ToolRequest(3, "torrelin_sdk_get_example", new { useCase = "" }));

        // A whitespace-only query, a missing className and an empty useCase are all answered as
        // normal tool text asking for input, not as JSON-RPC errors.
        Assert.Equal("Please provide a search query.", Text(replies[0]));
        Assert.Equal("Please provide a class name.", Text(replies[1]));
        Assert.Equal("Please provide a use case.", Text(replies[2]));
    }

    [Fact]
    public void UnknownNames_AreErrorsCarryingTheRequestId()
    {
        var replies = Run(
            ToolRequest(1, "torrelin_sdk_get_class", new { className = "Nope" }),
            ToolRequest("two", "torrelin_sdk_get_example", new { useCase = "teleport" }),
            ToolRequest(3, "no_such_tool", new { }),
            Request(4, "resources/read", new { uri = "torrelin-sdk://nope" }),
            Request(5, "server/discover"));

        // The four unknown names, including an unknown tool, come back as -32603 errors rather
        // than tool text.
        Assert.All(replies.Take(4), r => Assert.Equal(-32603, r["error"]!["code"]!.GetValue<int>()));
        Assert.Equal(1, replies[0]["id"]!.GetValue<int>());
        // A string id is echoed back as a string, not converted.
        Assert.Equal("two", replies[1]["id"]!.GetValue<string>());
        Assert.StartsWith("Class 'Nope' not found.", replies[0]["error"]!["message"]!.GetValue<string>());
        Assert.StartsWith("No example found for 'teleport'.", replies[1]["error"]!["message"]!.GetValue<string>());
        Assert.Equal("Unknown tool: no_such_tool", replies[2]["error"]!["message"]!.GetValue<string>());
        Assert.Equal("Unknown resource: torrelin-sdk://nope", replies[3]["error"]!["message"]!.GetValue<string>());
        Assert.Equal(5, replies[4]["id"]!.GetValue<int>());
        // An unknown JSON-RPC method gets -32601, the standard method-not-found code, unlike the
        // unknown names above.
        Assert.Equal(-32601, replies[4]["error"]!["code"]!.GetValue<int>());
    }

    [Fact]
    public void BadBlankAndNotificationLines_LeaveTheNextRequestServed()
    {
        var replies = Run(
            "not json",
            "",
            """{"jsonrpc":"2.0","method":"notifications/initialized"}""",
            Request(7, "tools/list"));

        // Four lines produce two replies: the blank line and the notification, which has no id,
        // get no answer at all.
        Assert.Equal(2, replies.Count);
        // The unparsable line is answered with an error whose id is JSON null or absent; the
        // indexer returns null in both cases.
        Assert.Null(replies[0]["id"]);
        Assert.Equal(-32603, replies[0]["error"]!["code"]!.GetValue<int>());
        // The request after the bad lines is still answered, so a malformed line does not end the
        // session.
        Assert.Equal(7, replies[1]["id"]!.GetValue<int>());
        Assert.NotNull(replies[1]["result"]);
    }
}
