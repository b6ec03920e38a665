/*
 * Runs the built app as a child process over redirected standard input and output. It cancels one
 * task with SIGINT and lets another finish, then checks the console output and the summary file
 * written.
 */
using System.Diagnostics;
using Xunit;

namespace CylaRix.Tests;

public class ProgramTests
{
    [Fact]
    public async Task ProgramRunsTheChosenTaskCancelsOnCtrlCAndComesBackToTheList()
    {
        // One subfolder and three files, the 4096-byte text file being the largest.
        var folder = TaskRunner.NewFolder(("src/a.cs", "class A {}"), ("b.cs", "class B {}"), ("notes.txt", new string('x', 4096)));

        // CylaRix.App.dll must sit in the test output folder.
        var start = new ProcessStartInfo("dotnet", "CylaRix.App.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using var program = Process.Start(start)!;
        // 6 picks the sixth entry of the menu array, the rewrite task; the later 4 picks the
        // project summary.
        await program.StandardInput.WriteLineAsync("6");
        await ReadUntil(program.StandardOutput, "Please provide the text you want to rewrite:");
        // kill -INT delivers SIGINT, which .NET raises as Console.CancelKeyPress, so this needs a
        // kill command on the machine.
        Process.Start("kill", $"-INT {program.Id}")!.WaitForExit();
        await ReadUntil(program.StandardOutput, "Task canceled.");
        await ReadUntil(program.StandardOutput, "Choose a task by number");

        await program.StandardInput.WriteLineAsync("4");
        await program.StandardInput.WriteLineAsync(folder);
        // Closing input makes the next menu read return null, so the program exits after the
        // summary.
        program.StandardInput.Close();
        var output = await program.StandardOutput.ReadToEndAsync();
        await program.WaitForExitAsync();

        Assert.Contains("✅ Project summary generated", output);
        Assert.EndsWith("Choose a task by number, or type exit:\n", output);
        var summary = File.ReadAllText(Path.Combine(folder, "ProjectSummary.md"));
        Assert.Contains("- Total Folders: 1\n- Total Files: 3\n", summary);
        Assert.Contains("- `.cs`: 2\n- `.txt`: 1\n", summary);
        // 4096 bytes shows as 4 KB.
        Assert.Contains("## Top 10 Largest Files\n- `notes.txt` (4 KB)\n", summary);
    }

    private static async Task ReadUntil(StreamReader output, string text)
    {
        string? line;
        // Reads lines until one contains the text and fails if output ends first.
        do line = await output.ReadLineAsync();
        while (line != null && !line.Contains(text));
        Assert.NotNull(line);
    }
}
