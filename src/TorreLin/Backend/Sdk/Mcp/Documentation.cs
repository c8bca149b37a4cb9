/*
 * Turns the static SdkData content into Markdown answers for the MCP tools and resources. The
 * constructor keeps references to the shared class, example and best-practice collections and
 * renders the numbered best-practice page and the combined examples page once per instance.
 * Search, GetClassInfo, GetExample and ListClasses then format text on demand. Blank input returns
 * a short prompt string, while an unknown class or example throws ArgumentException with a message
 * listing what is available.
 */
using TorreLin.Backend.Sdk.Mcp.Data;

namespace TorreLin.Backend.Sdk.Mcp;

/// <summary>
/// TORRELIN Backend SDK documentation provider
/// </summary>
public class Documentation
{
    /// <summary>
    /// These reference SdkData's collections rather than copies, so every instance reads the same
    /// data.
    /// </summary>
    private readonly Dictionary<string, ClassInfo> _classes;
    private readonly Dictionary<string, string> _examples;
    private readonly string[] _bestPractices;

    public string QuickStart { get; }
    /// <summary>
    /// The rendered Markdown page; the raw sentences stay in _bestPractices for search.
    /// </summary>
    public string BestPractices { get; }
    public string Examples { get; }

    /// <summary>
    /// The fields must be assigned before the Generate calls, because those methods read
    /// _bestPractices and _examples.
    /// </summary>
    public Documentation()
    {
        _classes = SdkData.Classes;
        _examples = SdkData.Examples;
        _bestPractices = SdkData.BestPractices;
        QuickStart = SdkData.QuickStart;
        BestPractices = GenerateBestPractices();
        Examples = GenerateExamples();
    }

    public string SearchSdk(string query)
    {
        return Search(query);
    }

    public string GetQuickStart()
    {
        return QuickStart;
    }

    public string GetBestPractices()
    {
        return BestPractices;
    }

    /// <summary>
    /// Collects at most 8 case-insensitive substring matches. For each class it checks the name or
    /// description, then the properties, then the methods, so one class can add several entries.
    /// Example keys and best-practice sentences follow only while fewer than 8 are found. For
    /// example, "metadata" gives four entries: the controller base by its description, the Metadata
    /// properties of the controller base and IOdooPluginController, and OdooPluginMetadata by its
    /// name.
    /// </summary>
    private string Search(string query)
    {
        if (string.IsNullOrWhiteSpace(query))
        {
            return "Please provide a search query.";
        }

        // Invariant lowering on both sides keeps matching independent of the current culture.
        var lowerQuery = query.ToLowerInvariant();
        var results = new List<string>();

        // Search in classes
        foreach (var (name, info) in _classes)
        {
            if (name.ToLowerInvariant().Contains(lowerQuery) || 
                info.Description.ToLowerInvariant().Contains(lowerQuery))
            {
                results.Add($"## {name} ({info.Type})\n{info.Description}\n");
                // This break leaves the class loop at once, skipping the properties and methods of
                // this class as well.
                if (results.Count >= 8) break;
            }

            // Search in properties
            foreach (var prop in info.Properties)
            {
                if (prop.Name.ToLowerInvariant().Contains(lowerQuery) || 
                    prop.Description.ToLowerInvariant().Contains(lowerQuery))
                {
                    results.Add($"## {name}.{prop.Name}\n**Type:** `{prop.Type}`\n{prop.Description}\n");
                    // This break only leaves the property loop; the check below then stops the
                    // class loop.
                    if (results.Count >= 8) break;
                }
            }
            if (results.Count >= 8) break;

            // Search in methods
            foreach (var method in info.Methods)
            {
                if (method.Name.ToLowerInvariant().Contains(lowerQuery) || 
                    method.Description.ToLowerInvariant().Contains(lowerQuery))
                {
                    results.Add($"## {name}.{method.Name}()\n**Returns:** `{method.Type}`\n{method.Description}\n");
                    if (results.Count >= 8) break;
                }
            }
            if (results.Count >= 8) break;
        }

        // Search in examples
        if (results.Count < 8)
        {
            // Only keys are matched, so "error" finds error-handling but words that appear only
            // inside a snippet find nothing.
            foreach (var (key, value) in _examples)
            {
                if (key.ToLowerInvariant().Contains(lowerQuery))
                {
                    results.Add($"## Example: {key}\n```csharp\n{value}\n```\n");
                    if (results.Count >= 8) break;
                }
            }
        }

        // Search in best practices
        if (results.Count < 8)
        {
            foreach (var bp in _bestPractices)
            {
                if (bp.ToLowerInvariant().Contains(lowerQuery))
                {
                    results.Add($"**Best Practice:** {bp}\n");
                    if (results.Count >= 8) break;
                }
            }
        }

        if (results.Count == 0)
        {
            return $"No results found for '{query}'.\n\nTry searching for: authentication, controller, metadata, plugin, service, api key";
        }

        // The count is the number of entries gathered, at most 8, and entries are separated by
        // horizontal rules.
        return $"# Search Results for '{query}'\n\nFound {results.Count} result(s):\n\n{string.Join("\n---\n\n", results)}\n\nUse get_class_info tool to get detailed information about any class.";
    }

    /// <summary>
    /// Looks up the exact, case-sensitive key. A blank name returns a prompt. An unknown name
    /// throws with the list of keys, which the server sends back as a -32603 error message. The
    /// page lists sections in a fixed order and skips any that have no data.
    /// </summary>
    public string GetClassInfo(string className)
    {
        if (string.IsNullOrWhiteSpace(className))
        {
            return "Please provide a class name.";
        }

        if (!_classes.TryGetValue(className,  out var classInfo))
        {
            var available = string.Join(", ", _classes.Keys);
            throw new ArgumentException($"Class '{className}' not found.\n\nAvailable classes: {available}");
        }

        // Entries are joined with "\n" at the end, so the entries that start with "\n" put a blank
        // line before their headings.
        var result = new List<string>
        {
            $"# {classInfo.Name}\n",
            $"**Namespace:** `{classInfo.Namespace}`",
            $"**Type:** {classInfo.Type}"
        };

        if (!string.IsNullOrEmpty(classInfo.Inheritance))
        {
            result.Add($"**Inherits:** {classInfo.Inheritance}");
        }

        result.Add($"\n## Description\n{classInfo.Description}");

        if (!string.IsNullOrEmpty(classInfo.Constructor))
        {
            result.Add($"\n## Constructor\n```csharp\n{classInfo.Constructor}\n```");
        }

        if (classInfo.Properties.Length > 0)
        {
            result.Add("\n## Properties");
            foreach (var prop in classInfo.Properties)
            {
                result.Add($"\n### {prop.Name}");
                result.Add($"- **Type:** `{prop.Type}`");
                result.Add($"- **Access:** {prop.Access}");
                result.Add($"- **Description:** {prop.Description}");
            }
        }

        if (classInfo.Methods.Length > 0)
        {
            result.Add("\n## Methods");
            foreach (var method in classInfo.Methods)
            {
                result.Add($"\n### {method.Name}()");
                result.Add($"- **Returns:** `{method.Type}`");
                result.Add($"- **Access:** {method.Access}");
                // A method without a Signature, for example one named Foo, shows `Foo()` here.
                result.Add($"- **Signature:** `{method.Signature ?? $"{method.Name}()"}`");
                result.Add($"- **Description:** {method.Description}");
                // When Exceptions is null the comparison is null > 0, which is false, so no list
                // is added.
                if (method.Exceptions?.Length > 0)
                {
                    result.Add("\n**Exceptions:**");
                    foreach (var exc in method.Exceptions)
                    {
                        result.Add($"- {exc}");
                    }
                }
            }
        }

        if (!string.IsNullOrEmpty(classInfo.Example))
        {
            result.Add($"\n## Example Usage\n```csharp\n{classInfo.Example}\n```");
        }

        return string.Join("\n", result);
    }

    /// <summary>
    /// Tries an exact match of the lowercased use case, then the first key in iteration order that
    /// contains it or is contained in it. "Error" finds error-handling, and "post" finds
    /// post-with-validation. A short text that fits several keys returns whichever comes first.
    /// </summary>
    public string GetExample(string useCase)
    {
        if (string.IsNullOrWhiteSpace(useCase))
        {
            return "Please provide a use case.";
        }

        var lowerUseCase = useCase.ToLowerInvariant();

        // Direct match
        if (_examples.TryGetValue(lowerUseCase, out var example))
        {
            return $"# Example: {lowerUseCase}\n\n```csharp\n{example}\n```";
        }

        // Partial match
        foreach (var (key, value) in _examples)
        {
            // The reverse test lets a longer phrase that contains a whole key, such as "show
            // basic-get-endpoint", find that key.
            if (key.Contains(lowerUseCase, StringComparison.OrdinalIgnoreCase) ||
                lowerUseCase.Contains(key, StringComparison.OrdinalIgnoreCase))
            {
                return $"# Example: {key}\n\n```csharp\n{value}\n```";
            }
        }

        var available = string.Join("\n", _examples.Keys.Select(k => $"- {k}"));
        // Reached only when no key matches in either direction; the message lists every key as a
        // bullet.
        throw new ArgumentException($"No example found for '{useCase}'.\n\nAvailable examples:\n{available}");
    }

    /// <summary>
    /// Sorts by key and keeps each description only up to its first period. For example, the
    /// controller base becomes "Base class for all Odoo plugin controllers", and a description
    /// without a period is kept whole.
    /// </summary>
    public string ListClasses()
    {
        var classList = _classes
            .OrderBy(x => x.Key)
            .Select(kvp => $"- **{kvp.Key}** ({kvp.Value.Type}): {kvp.Value.Description.Split('.')[0]}");

        return $"# TORRELIN Backend SDK Classes\n\n{string.Join("\n", classList)}\n\nUse GetClassInfo to get detailed information about any class.";
    }

    private string GenerateBestPractices()
    {
        // Select's index starts at zero, so adding 1 numbers the sentences from 1.
        var practices = _bestPractices.Select((p, i) => $"{i + 1}. {p}");
        return $"# TORRELIN Backend SDK Best Practices\n\n{string.Join("\n", practices)}";
    }

    private string GenerateExamples()
    {
        // ToUpper uses the current culture, turning basic-get-endpoint into the heading
        // BASIC-GET-ENDPOINT, and the sections are separated by horizontal rules.
        var examples = _examples.Select(kvp => $"## {kvp.Key.ToUpper()}\n\n```csharp\n{kvp.Value}\n```");
        return $"# TORRELIN Backend SDK Code Examples\n\n{string.Join("\n\n---\n\n", examples)}";
    }
}
