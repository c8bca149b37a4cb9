/*
 * Holds the static documentation content that Documentation formats. It includes a Markdown
 * quick-start text, a table of class descriptions keyed by class name, a list of best-practice
 * sentences and a table of code snippets keyed by a hyphenated use-case name. ClassInfo and
 * MemberInfo are mutable holders of strings and arrays. Their non-nullable members start as empty
 * strings or empty arrays, so formatting code reads Properties, Methods and Description without
 * null checks, while the nullable members mark optional sections. The collections are built once
 * by static initializers and are read through references held by every Documentation instance.
 */
namespace TorreLin.Backend.Sdk.Mcp.Data;

/// <summary>
/// SDK class information
/// </summary>
public class ClassInfo
{
    /// <summary>
    /// GetClassInfo prints this as the page heading, while search, listing and lookup use the
    /// dictionary key; in every entry of Classes the two are equal.
    /// </summary>
    public string Name { get; set; } = "";
    /// <summary>
    /// Printed as inline code under the heading; search does not look at it.
    /// </summary>
    public string Namespace { get; set; } = "";
    /// <summary>
    /// Shown verbatim in parentheses by search and ListClasses and as the Type line of a class
    /// page; the entries hold "Abstract Class", "Interface" and "Record (C# 9+)".
    /// </summary>
    public string Type { get; set; } = ""; // "Abstract Class", "Interface", "Record"
    /// <summary>
    /// Null or empty leaves out the Inherits line; only the controller base entry sets it.
    /// </summary>
    public string? Inheritance { get; set; }
    /// <summary>
    /// Matched by search; ListClasses shows only the text before its first period, so the first
    /// sentence should stand alone as a summary.
    /// </summary>
    public string Description { get; set; } = "";
    /// <summary>
    /// An empty array leaves out the Properties section of a class page; search checks each
    /// property's name and description.
    /// </summary>
    public MemberInfo[] Properties { get; set; } = Array.Empty<MemberInfo>();
    /// <summary>
    /// Like Properties: empty means no Methods section, and search checks each method's name and
    /// description.
    /// </summary>
    public MemberInfo[] Methods { get; set; } = Array.Empty<MemberInfo>();
    /// <summary>
    /// When set, shown as a code block under a Constructor heading; search does not look at it.
    /// </summary>
    public string? Constructor { get; set; }
    /// <summary>
    /// When set, shown as a code block under Example Usage; search does not look at it.
    /// </summary>
    public string? Example { get; set; }
}

/// <summary>
/// Member (property or method) information
/// </summary>
public class MemberInfo
{
    /// <summary>
    /// Matched by search; on a class page a method's name is shown with "()" appended.
    /// </summary>
    public string Name { get; set; } = "";
    /// <summary>
    /// Holds a property's type or a method's return type, shown as the Type or Returns line.
    /// </summary>
    public string Type { get; set; } = "";
    /// <summary>
    /// Free text printed as the Access line of a class page only.
    /// </summary>
    public string Access { get; set; } = "";
    /// <summary>
    /// Matched case-insensitively by search alongside Name.
    /// </summary>
    public string Description { get; set; } = "";
    /// <summary>
    /// Only methods use it; when null, GetClassInfo shows the name followed by "()" instead.
    /// </summary>
    public string? Signature { get; set; }
    /// <summary>
    /// Null or empty skips the Exceptions list; each string becomes one bullet line.
    /// </summary>
    public string[]? Exceptions { get; set; }
}

/// <summary>
/// SDK documentation data
/// </summary>
public static class SdkData
{
    /// <summary>
    /// A verbatim string, so each doubled quote yields one quote character in the text;
    /// Documentation returns it unchanged as the quick-start page and resource.
    /// </summary>
    public static readonly string QuickStart = @"# TORRELIN Backend SDK - Quick Start

## Installation

```bash
dotnet add package TORRELIN.Backend.SDK.Server
```

## Create Your First Plugin

1. Create a new controller class inheriting from `OdooPluginControllerBase`:

```csharp
using TORRELIN.Backend.SDK.Server;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MyCompany.Plugin.CustomModule;

[Route(""api/custom"")]
[Authorize(Policy = ""OdooApiPolicy"")]
public class CustomController : OdooPluginControllerBase
{
    public override OdooPluginMetadata Metadata => new(
        Name: ""custom_module"",
        DisplayName: ""My Custom Module"",
        Version: ""1.0.0"",
        RequiredOdooModules: new[] { ""base"", ""custom_module"" }
    );

    public CustomController(IOdooUserService odooService) : base(odooService) { }

    [HttpGet(""data"")]
    public async Task<IActionResult> GetData()
    {
        var apiKey = GetUserApiKey();
        // Use apiKey to make Odoo API calls
        return Ok(new { message = ""Hello from custom plugin!"" });
    }
}
```

2. Build and deploy your plugin to the TORRELIN Backend Server plugins directory

## Key Concepts

- **OdooPluginControllerBase**: Base class providing Odoo authentication context
- **IOdooUserService**: Service for accessing authenticated user's API key
- **OdooPluginMetadata**: Plugin metadata for registration and dependency validation
- **[Authorize(Policy = ""OdooApiPolicy"")]**: Required authorization attribute

## Version Compatibility

| SDK Version | Backend Server Version | .NET Version |
|------------|----------------------|--------------|
| 1.0.0      | 1.0.0+              | .NET 10.0    |
";

    /// <summary>
    /// Keys are the exact, case-sensitive names GetClassInfo looks up and that ReadResource passes
    /// for its api URIs. A new entry shows up in search, in ListClasses sorted by key and through
    /// the get_class tool, but it can be read as a resource only if a URI for it exists in the
    /// resource switch. Dictionary iteration supplies the order in which search reports classes.
    /// </summary>
    public static readonly Dictionary<string, ClassInfo> Classes = new()
    {
        ["OdooPluginControllerBase"] = new()
        {
            Name = "OdooPluginControllerBase",
            Namespace = "TORRELIN.Backend.SDK.Server",
            Type = "Abstract Class",
            Inheritance = "ControllerBase, IOdooPluginController",
            Description = "Base class for all Odoo plugin controllers. Provides access to authenticated user context and standardized plugin metadata.",
            Properties = new[]
            {
                new MemberInfo { Name = "OdooService", Type = "IOdooUserService", Access = "protected", Description = "Service for accessing Odoo user authentication context" },
                new MemberInfo { Name = "Metadata", Type = "OdooPluginMetadata", Access = "public abstract", Description = "Plugin metadata containing name, version, and required modules (must be overridden)" }
            },
            Methods = new[]
            {
                new MemberInfo { Name = "GetUserApiKey", Type = "string", Access = "protected", Description = "Convenience method to retrieve the current authenticated user's Odoo API key", Signature = "protected string GetUserApiKey()" }
            },
            Constructor = "protected OdooPluginControllerBase(IOdooUserService odooService)",
            Example = @"[Route(""api/example"")]
[Authorize(Policy = ""OdooApiPolicy"")]
public class ExampleController : OdooPluginControllerBase
{
    public override OdooPluginMetadata Metadata => new(
        Name: ""example"",
        DisplayName: ""Example Plugin"",
        Version: ""1.0.0"",
        RequiredOdooModules: new[] { ""base"" }
    );

    public ExampleController(IOdooUserService odooService)
        : base(odooService) { }

    [HttpGet]
    public IActionResult Get()
    {
        var apiKey = GetUserApiKey();
        return Ok(new { apiKey });
    }
}"
        },
        ["IOdooPluginController"] = new()
        {
            Name = "IOdooPluginController",
            Namespace = "TORRELIN.Backend.SDK.Server",
            Type = "Interface",
            Description = "Contract interface for plugin controller discovery and registration by the TORRELIN Backend Server",
            Properties = new[]
            {
                new MemberInfo { Name = "Metadata", Type = "OdooPluginMetadata", Access = "public", Description = "Property exposing plugin metadata for discovery" }
            }
        },
        ["IOdooUserService"] = new()
        {
            Name = "IOdooUserService",
            Namespace = "TORRELIN.Backend.SDK.Server",
            Type = "Interface",
            Description = "Service interface providing access to authenticated Odoo user context and authentication information. Injected by the TORRELIN Backend Server.",
            Methods = new[]
            {
                new MemberInfo
                {
                    // The only member with an Exceptions array, so its class page is the only one
                    // that shows an Exceptions list.
                    Name = "GetCurrentUserApiKey",
                    Type = "string",
                    Access = "public",
                    Description = "Retrieves the API key for the current authenticated user. Throws UnauthorizedAccessException if no user is authenticated.",
                    Signature = "string GetCurrentUserApiKey()",
                    Exceptions = new[] { "UnauthorizedAccessException - when no authenticated user is found" }
                }
            }
        },
        ["OdooPluginMetadata"] = new()
        {
            Name = "OdooPluginMetadata",
            Namespace = "TORRELIN.Backend.SDK.Server",
            Type = "Record (C# 9+)",
            Description = "Immutable record containing plugin metadata for registration, routing, and dependency validation",
            Properties = new[]
            {
                new MemberInfo { Name = "Name", Type = "string", Access = "public", Description = "Internal plugin name used for routing and identification. Use lowercase with underscores (Odoo conventions)." },
                new MemberInfo { Name = "DisplayName", Type = "string", Access = "public", Description = "Human-readable display name for the plugin" },
                new MemberInfo { Name = "Version", Type = "string", Access = "public", Description = "Plugin version string (semantic versioning recommended)" },
                new MemberInfo { Name = "RequiredOdooModules", Type = "string[]", Access = "public", Description = "Array of required Odoo module technical names. Server validates these modules are installed." }
            },
            Example = @"public override OdooPluginMetadata Metadata => new(
    Name: ""inventory_manager"",
    DisplayName: ""Inventory Manager"",
    Version: ""1.2.0"",
    RequiredOdooModules: new[] { ""base"", ""stock"", ""product"" }
);"
        }
    };

    /// <summary>
    /// Array order is the page order: GenerateBestPractices numbers the ten sentences 1 to 10 as
    /// stored, and search matches substrings of each whole sentence.
    /// </summary>
    public static readonly string[] BestPractices = new[]
    {
        "Always use [Authorize(Policy = \"OdooApiPolicy\")] attribute on controller classes",
        "Use lowercase with underscores for plugin names (following Odoo naming conventions)",
        "Declare all required Odoo modules in RequiredOdooModules array",
        "Follow semantic versioning for plugin versions",
        "Handle UnauthorizedAccessException when calling GetUserApiKey()",
        "Keep plugin names unique across all deployed plugins",
        "Document your plugin's API endpoints with XML comments",
        "Use the GetUserApiKey() helper method instead of accessing OdooService directly",
        "Test your plugin with different Odoo user contexts",
        "Implement proper error handling and return appropriate HTTP status codes"
    };

    /// <summary>
    /// GetExample lowercases the use case before the exact lookup, so only lowercase keys can be
    /// found directly. Search matches these keys but never the snippet bodies. GenerateExamples
    /// prints each key in upper case as a section heading.
    /// </summary>
    public static readonly Dictionary<string, string> Examples = new()
    {
        ["basic-get-endpoint"] = @"[HttpGet(""items"")]
public IActionResult GetItems()
{
    var apiKey = GetUserApiKey();
    // Use apiKey to call Odoo API
    return Ok(new[] { ""item1"", ""item2"" });
}",
        ["post-with-validation"] = @"[HttpPost(""items"")]
public async Task<IActionResult> CreateItem([FromBody] CreateItemRequest request)
{
    if (!ModelState.IsValid)
        return BadRequest(ModelState);

    var apiKey = GetUserApiKey();
    // Use apiKey to create item in Odoo

    return CreatedAtAction(nameof(GetItems), new { id = 123 }, request);
}",
        ["error-handling"] = @"[HttpGet(""protected-data"")]
public IActionResult GetProtectedData()
{
    try
    {
        var apiKey = GetUserApiKey();
        // Use apiKey...
        return Ok(data);
    }
    catch (UnauthorizedAccessException)
    {
        return Unauthorized(new { error = ""Authentication required"" });
    }
    catch (Exception ex)
    {
        return StatusCode(500, new { error = ex.Message });
    }
}",
        ["dependency-injection"] = @"public class AdvancedController : OdooPluginControllerBase
{
    private readonly ILogger<AdvancedController> _logger;
    private readonly IMyCustomService _customService;

    public AdvancedController(
        IOdooUserService odooService,
        ILogger<AdvancedController> logger,
        IMyCustomService customService)
        : base(odooService)
    {
        _logger = logger;
        _customService = customService;
    }

    [HttpGet]
    public IActionResult Get()
    {
        _logger.LogInformation(""Processing request"");
        return Ok(_customService.GetData(GetUserApiKey()));
    }
}"
    };
}
