/*
 * Runs each AI task end to end against a local Ollama-style server whose generate endpoint streams
 * the prompt back. Each answer therefore equals the prompt the task built. The flight test uses a
 * local flight page server instead.
 */
using System.Text.RegularExpressions;
using CylaRix.Core.Services;
using CylaRix.Tasks.AIPromptCreatorTask;
using CylaRix.Tasks.AISqlDatabaseAnalyzerTask;
using CylaRix.Tasks.FlightCheckerStatusTask;
using CylaRix.Tasks.RenameFilesInFolderTask;
using CylaRix.Tasks.RewriteContentTask;
using CylaRix.Tasks.SummarizeTextTask;
using Xunit;

namespace CylaRix.Tests;

// These run against the stand-ins of stubs/ (stubs/with-standins dotnet test).
public class TaskTests
{
    [Fact]
    public async Task PromptCreatorStoresPromptsAndFillsTheirParameters()
    {
        var file = Path.Combine(TaskRunner.NewFolder(), "prompts.json");
        // With an empty store, the answers give a name, a template, and then the value for
        // {TOPIC}.
        var first = await TaskRunner.RunAsync(new AIPromptCreatorTask(), new JsonFileSettingsStorage(file), "Poem", "Write a poem about {TOPIC}", "cats");
        Assert.Equal("No prompts found. Let's create one.", first[0]);
        // The echoed response is the template with cats filled in.
        Assert.Equal(new[] { "Bot: Generating response...", "Bot: ✅ Response complete:\nWrite a poem about cats" }, first[^2..]);

        // A second run on the same file lists the saved prompt, and "1" picks it.
        var second = await TaskRunner.RunAsync(new AIPromptCreatorTask(), new JsonFileSettingsStorage(file), "1", "dogs");
        Assert.Contains("1. Poem", second[0]);
        Assert.Equal("Bot: ✅ Response complete:\nWrite a poem about dogs", second[^1]);

        // A choice that isn't a number is refused.
        var third = await TaskRunner.RunAsync(new AIPromptCreatorTask(), new JsonFileSettingsStorage(file), "first");
        Assert.Equal("Invalid selection.", third[^1]);
    }

    [Fact]
    public async Task SqlAnalyzerWritesASectionForEachSqlFileInSubfoldersToo()
    {
        // One .sql file at the top, one in a subfolder, and one file that isn't SQL.
        var folder = TaskRunner.NewFolder(
            ("orders.sql", "CREATE TABLE Orders (Id INT);"),
            ("schema/customers.sql", "CREATE TABLE Customers (Id INT);"),
            ("notes.txt", "not sql"));

        var messages = await TaskRunner.RunAsync(new AISqlDatabaseAnalyzerTask(), TaskRunner.NewStorage(), folder);

        var report = File.ReadAllText(Path.Combine(folder, "AI_SQL_DatabaseAnalysis.md"));
        // Each .sql file gets one section; since the answer echoes the prompt, the prompt's
        // opening appears once per file along with that file's SQL.
        Assert.Equal(2, Regex.Matches(report, "You are a database expert AI").Count);
        Assert.Contains("CREATE TABLE Orders (Id INT);", report);
        Assert.Contains("CREATE TABLE Customers (Id INT);", report);
        Assert.DoesNotContain("not sql", report);
        Assert.StartsWith("✅ AI SQL analysis completed.", messages[^1]);

        // An empty folder ends with a warning.
        var noSql = await TaskRunner.RunAsync(new AISqlDatabaseAnalyzerTask(), TaskRunner.NewStorage(), TaskRunner.NewFolder());
        Assert.Equal("⚠ No .sql files found.", noSql[^1]);
    }

    [Fact]
    public async Task RenameGivesSupportedFilesUniqueNamesOfAtMostThreeWords()
    {
        var folder = TaskRunner.NewFolder(("a.txt", "first"), ("b.txt", "second"), ("docs/c.md", "third"), ("photo.png", "image"));

        // The echoed prompt's first three words form the new name. Every supported file gets the
        // same base, and later ones get a numeric suffix; the png is left alone.
        var messages = await TaskRunner.RunAsync(new RenameFilesInFolderTask(), TaskRunner.NewStorage(), folder, "");

        var names = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(Path.GetFileName).ToList();
        Assert.Equal(4, names.Count);
        Assert.Contains("photo.png", names);
        Assert.All(names.Where(name => name != "photo.png"), name => Assert.Matches(@"^You_are_an(_\d+)?\.(txt|md)$", name));
        // One check-mark message per renamed file: three.
        Assert.Equal(3, messages.Count(message => message.StartsWith("✔ ")));
    }

    [Fact]
    public async Task RewriteStreamsTheAnswerThenCompletes()
    {
        // The answers are the text and then the style.
        var messages = await TaskRunner.RunAsync(new RewriteContentTask(), TaskRunner.NewStorage(), "see you soon", "formal");

        Assert.Contains("Bot: Rewrite the ", messages);
        // The last message holds the echoed prompt built from both answers.
        Assert.Equal("Bot: ✅ Rewritten content complete:\nRewrite the following text in formal style:\n\nsee you soon", messages[^1]);
    }

    [Fact]
    public async Task SummarizeWithoutAStyleAsksForAShortSummary()
    {
        var messages = await TaskRunner.RunAsync(new SummarizeTextTask(), TaskRunner.NewStorage(), "A long text.", "");

        // An empty style falls back to a short format.
        Assert.Equal("Bot: ✅ Summary content complete:\nSummarize the following text in a short format:\n\nA long text.", messages[^1]);
    }

    [Fact]
    public async Task FlightDetailsAreReadFromTheFlightPageAndSummarized()
    {
        // Lowercase input comes back upper-cased; the details come from the page the local server
        // builds from flights.json.
        var messages = await TaskRunner.RunAsync(new FlightAwareFlightDetailsTask(), TaskRunner.NewStorage(), "hv1234");
        Assert.StartsWith("✈ Flight Summary for HV1234:", messages[^1]);
        Assert.Contains("Airline: Transavia", messages[^1]);
        Assert.Contains("Status: On time", messages[^1]);

        var empty = await TaskRunner.RunAsync(new FlightAwareFlightDetailsTask(), TaskRunner.NewStorage(), " ");
        // A blank flight number gives exactly one message after the first, the error.
        Assert.Equal("❌ Flight number cannot be empty.", Assert.Single(empty.Skip(1)));
    }
}
