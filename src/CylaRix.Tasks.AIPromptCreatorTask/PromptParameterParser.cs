/*
 * Pulls each distinct name written between braces out of a template, such as NAME from "{NAME}".
 */
using System.Text.RegularExpressions;

namespace CylaRix.Tasks.AIPromptCreatorTask;

public static class PromptParameterParser
{
    public static List<string> Extract(string template)
    {
        var matches = Regex.Matches(template, @"{(.*?)}");
        return matches
            .Select(m => m.Groups[1].Value)
            .Distinct()
            .ToList();
    }
}
