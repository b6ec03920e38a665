/*
 * Asks the user for a folder, collects every .sql file in it and its subfolders, and sends each
 * file's text to the AI service inside a fixed analysis prompt. The streamed replies are joined
 * into one Markdown report, which is written back into that folder. Progress messages go to the
 * chat. A failure on one file is noted in the report and the loop moves on to the next file.
 */
using CylaRix.Core.Contracts;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace CylaRix.Tasks.AISqlDatabaseAnalyzerTask
{
    public class AISqlDatabaseAnalyzerTask : ITask
    {
        public async Task ExecuteAsync(ITaskContext context, IAIService aiService, ISettingsStorage settingsStorage)
        {
            // 1. Ask user for folder path
            string folderPath = await context.AskUserAsync("Enter folder containing SQL files:", "folderPath");
            // An empty, whitespace-only or nonexistent path ends the task before any scanning or
            // file writing.
            if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
            {
                await context.ChatService.SendBotMessageAsync("❌ Invalid folder path. Task cancelled.");
                return;
            }

            await context.ChatService.SendBotMessageAsync($"📂 Scanning folder: {folderPath} for .sql files...");

            // 2. Gather SQL files
            var sqlFiles = Directory.GetFiles(folderPath, "*.sql", SearchOption.AllDirectories);
            if (sqlFiles.Length == 0)
            {
                await context.ChatService.SendBotMessageAsync("⚠ No .sql files found.");
                return;
            }

            var report = new StringBuilder();
            report.AppendLine($"# AI SQL Database Analysis: {Path.GetFileName(folderPath)}\n");

            // 3. Process each file
            foreach (var file in sqlFiles)
            {
                // This check sits outside the try, so a cancellation request stops the whole task
                // instead of being logged as a per-file error.
                context.CancellationToken.ThrowIfCancellationRequested();

                try
                {
                    string sqlContent = await File.ReadAllTextAsync(file);
                    await context.ChatService.SendBotMessageAsync($"Analyzing `{Path.GetFileName(file)}`...");

                    string prompt = $@"
You are a database expert AI. Analyze the following SQL file content:
{sqlContent}

1. Summarize the tables and their columns.
2. Suggest indexes where appropriate.
3. Highlight potential optimization issues or improvements.
4. Output the results in Markdown format, starting with the file name as a heading.
Do not change SQL code, only provide insights.
";

                    var analysisBuilder = new StringBuilder();
                    // The reply arrives as a stream of chunks, which are gathered here so that
                    // each file's analysis is appended to the report in one piece.
                    await foreach (var chunk in aiService.GenerateTextAsync(prompt, context.CancellationToken))
                    {
                        analysisBuilder.Append(chunk);
                    }

                    report.AppendLine(analysisBuilder.ToString());
                    report.AppendLine();
                }
                catch (Exception ex)
                {
                    // One unreadable file or failed AI call becomes a line in the report, so the
                    // remaining files are still analyzed.
                    report.AppendLine($"❌ Error analyzing file {Path.GetFileName(file)}: {ex.Message}");
                }
            }

            // 4. Save report
            string reportPath = Path.Combine(folderPath, "AI_SQL_DatabaseAnalysis.md");
            // Overwrites any earlier report of the same name in the scanned folder.
            await File.WriteAllTextAsync(reportPath, report.ToString());

            await context.ChatService.SendBotMessageAsync($"✅ AI SQL analysis completed. Report saved: `{reportPath}`");
        }
    }
}
