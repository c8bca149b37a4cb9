/*
 * Runs a JSON-RPC server over standard input and output that answers Model Context Protocol
 * requests about the SDK documentation, one message per line. The top-level loop parses each line
 * and dispatches on its method. initialize, tools/list and resources/list answer from fixed
 * objects and catalogs. resources/read and tools/call go to ReadResource and CallTool, which build
 * a Documentation instance and wrap its Markdown as resource contents or tool text. SendResponse
 * and SendError write the replies, and any exception from parsing or dispatch becomes an error
 * reply carrying the request id if it was read.
 */
using TorreLin.Backend.Sdk.Mcp;
using System.Text.Json;
using System.Text.Json.Nodes;

// Initialize documentation
var doc = new Documentation();

// Resources catalog
var resources = new List<object>
{
    new { uri = "torrelin-sdk://quick-start", name = "Quick Start Guide", mimeType = "text/markdown", description = "Quick start guide for TORRELIN Backend SDK" },
    new { uri = "torrelin-sdk://api/controller-base", name = "OdooPluginControllerBase API", mimeType = "text/markdown", description = "Base class for all plugin controllers" },
    new { uri = "torrelin-sdk://api/plugin-controller", name = "IOdooPluginController API", mimeType = "text/markdown", description = "Plugin controller interface" },
    new { uri = "torrelin-sdk://api/user-service", name = "IOdooUserService API", mimeType = "text/markdown", description = "User authentication service interface" },
    new { uri = "torrelin-sdk://api/metadata", name = "OdooPluginMetadata API", mimeType = "text/markdown", description = "Plugin metadata record" },
    new { uri = "torrelin-sdk://best-practices", name = "Best Practices", mimeType = "text/markdown", description = "Best practices for using the SDK" },
    new { uri = "torrelin-sdk://examples", name = "Code Examples", mimeType = "text/markdown", description = "Collection of code examples" }
};

// Tools catalog
var tools = new List<object>
{
    new
    {
        // Each inputSchema is a JSON Schema object whose properties Dictionary serializes as an
        // object keyed by argument name, and required names the arguments CallTool reads from
        // params.arguments; the last tool's empty dictionary gives an empty properties object and
        // no required list.
        name = "torrelin_sdk_search",
        description = "Search for SDK classes, methods, or concepts by keyword",
        inputSchema = new
        {
            type = "object",
            properties = new Dictionary<string, object>
            {
                ["query"] = new
                {
                    type = "string",
                    description = "Search query (e.g., 'authentication', 'metadata', 'controller')"
                }
            },
            required = new[] { "query" }
        }
    },
    new
    {
        name = "torrelin_sdk_get_class",
        description = "Get detailed information about a specific SDK class or interface",
        inputSchema = new
        {
            type = "object",
            properties = new Dictionary<string, object>
            {
                ["className"] = new
                {
                    type = "string",
                    description = "Name of the class (e.g., 'OdooPluginControllerBase', 'IOdooUserService')"
                }
            },
            required = new[] { "className" }
        }
    },
    new
    {
        name = "torrelin_sdk_get_example",
        description = "Get a code example for a specific use case",
        inputSchema = new
        {
            type = "object",
            properties = new Dictionary<string, object>
            {
                ["useCase"] = new
                {
                    type = "string",
                    description = "Use case (e.g., 'create controller', 'error handling', 'dependency injection')"
                }
            },
            required = new[] { "useCase" }
        }
    },
    new
    {
        name = "torrelin_sdk_list_classes",
        description = "List all available SDK classes and interfaces",
        inputSchema = new
        {
            type = "object",
            properties = new Dictionary<string, object>()
        }
    }
};

// Main request loop - read JSON-RPC requests from stdin
string? line;
// ReadLine returns null once standard input closes, which ends the loop and the program, so every
// request must arrive on a single line.
while ((line = Console.ReadLine()) != null)
{
    // Blank lines get no reply.
    if (string.IsNullOrWhiteSpace(line)) continue;

    // Declared before the try so an error reply carries the request's id; a line that does not
    // parse leaves it null.
    JsonNode? id = null;
    try
    {
        // Invalid JSON, or JSON that is not an object, throws and is answered with a null id; the
        // literal null deserializes to null and is skipped without a reply.
        var request = JsonSerializer.Deserialize<JsonObject>(line);
        if (request == null) continue;

        // A missing "method" gives null, which falls to the default arm and is answered with an
        // error.
        var method = request["method"]?.ToString();
        // The id is echoed back unchanged as a JSON node, so numeric and string ids keep their
        // type; notifications without an id get no reply at all.
        id = request["id"];
        // An explicit "id": null also reads as a null node, so such a request is treated like a
        // notification and gets no reply.
        if (id == null) continue;

        // Every arm yields an object; unknown methods throw, answered as method-not-found -32601.
        var result = method switch
        {
            "initialize" => new
            {
                protocolVersion = "2024-11-05",
                capabilities = new { resources = new { }, tools = new { } },
                serverInfo = new { name = "torrelin-backend-sdk", version = "1.0.0" }
            },
            "tools/list" => new { tools },
            "resources/list" => new { resources },
            "resources/read" => ReadResource(request["params"]?["uri"]?.ToString()),
            "tools/call" => CallTool(request["params"]?["name"]?.ToString(), request["params"]?["arguments"]),
            _ => throw new NotSupportedException($"Unknown method: {method}")
        };

        SendResponse(id, result);
    }
    catch (Exception ex)
    {
        // Parse failures, unknown tools, unknown resources and missing classes or examples all end
        // here as internal error -32603; only an unknown method is -32601.
        Console.Error.WriteLine($"Error: {ex.Message}");
        SendError(id, ex is NotSupportedException ? -32601 : -32603, ex.Message);
    }
}

// Helper: Send response
static void SendResponse(JsonNode? id, object? result)
{
    // The id node is written back as its JSON value, and result, declared as object, is serialized
    // by its runtime type, so the anonymous objects built by the dispatch keep all their fields.
    var response = new
    {
        jsonrpc = "2.0",
        id,
        result
    };
    // Default serializer options write compact output and escape newlines inside strings, so each
    // reply stays on one stdout line, matching the line-per-message input.
    Console.WriteLine(JsonSerializer.Serialize(response));
}

// Helper: Send error response
static void SendError(JsonNode? id, int code, string message)
{
    var error = new
    {
        jsonrpc = "2.0",
        id,
        error = new { code, message }
    };
    // Uses the same single-line framing as SendResponse; id is null when the failure happened
    // before the request's id was read.
    Console.WriteLine(JsonSerializer.Serialize(error));
}

// Helper: Read resource
static object ReadResource(string? uri)
{
    // A missing or blank uri throws here, which the loop reports as -32603.
    if (string.IsNullOrWhiteSpace(uri))
        throw new ArgumentException("URI is required");

    var doc = new Documentation();
    // URIs are matched exactly and case-sensitively, and each arm mirrors an entry of the
    // resources catalog; the four api entries pass class names that are keys in SdkData.Classes,
    // so they never reach GetClassInfo's not-found exception.
    var content = uri switch
    {
        "torrelin-sdk://quick-start" => doc.QuickStart,
        "torrelin-sdk://api/controller-base" => doc.GetClassInfo("OdooPluginControllerBase"),
        "torrelin-sdk://api/plugin-controller" => doc.GetClassInfo("IOdooPluginController"),
        "torrelin-sdk://api/user-service" => doc.GetClassInfo("IOdooUserService"),
        "torrelin-sdk://api/metadata" => doc.GetClassInfo("OdooPluginMetadata"),
        "torrelin-sdk://best-practices" => doc.BestPractices,
        "torrelin-sdk://examples" => doc.Examples,
        _ => throw new ArgumentException($"Unknown resource: {uri}")
    };

    return new
    {
        contents = new[]
        {
            new
            {
                // The requested uri is echoed back, with the Markdown text, as the only item of
                // contents.
                uri,
                mimeType = "text/markdown",
                text = content
            }
        }
    };
}

// Helper: Call tool
static object CallTool(string? toolName, JsonNode? args)
{
    var doc = new Documentation();
    
    // A missing argument becomes an empty string, which each Documentation method answers with a
    // prompt text instead of an exception; list_classes reads no arguments.
    var text = toolName switch
    {
        "torrelin_sdk_search" => doc.SearchSdk(args?["query"]?.ToString() ?? ""),
        "torrelin_sdk_get_class" => doc.GetClassInfo(args?["className"]?.ToString() ?? ""),
        "torrelin_sdk_get_example" => doc.GetExample(args?["useCase"]?.ToString() ?? ""),
        "torrelin_sdk_list_classes" => doc.ListClasses(),
        _ => throw new ArgumentException($"Unknown tool: {toolName}")
    };

    // The text goes back as a single content item of type text.
    return new
    {
        content = new[]
        {
            new { type = "text", text }
        }
    };
}
