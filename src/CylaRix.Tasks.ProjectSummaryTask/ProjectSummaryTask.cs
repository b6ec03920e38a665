using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CylaRix.Core.Contracts;

namespace CylaRix.Tasks.ProjectSummaryTask
{
    public class ProjectSummaryTask : ITask
    {
        public async Task ExecuteAsync(
            ITaskContext context,
            IAIService aiService,
            ISettingsStorage settingsStorage)
        {
            // =============================
            // USER INPUT
            // =============================

            string folderPath = await context.AskUserAsync(
                "Enter the root folder path for project summary:",
                "folderPath",
                null
            );

            // An empty or nonexistent path ends the task before any scanning.
            if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
            {
                await context.ChatService.SendBotMessageAsync("❌ Invalid folder path. Task cancelled.");
                return;
            }

            await context.ChatService.SendBotMessageAsync($"📂 Scanning folder: {folderPath}");

            // =============================
            // SCAN FOLDER
            // =============================

            string[] allFiles = Directory.GetFiles(folderPath, "*.*", SearchOption.AllDirectories);
            string[] allDirectories = Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories);

            // Extensions are lowercased so ".CS" and ".cs" count together. Files without an
            // extension fall under the empty key.
            var extensionCounts = allFiles
                .GroupBy(f => Path.GetExtension(f).ToLower())
                .OrderByDescending(g => g.Count())
                .ToDictionary(g => g.Key, g => g.Count());

            var topLargestFiles = allFiles
                .Select(f => new FileInfo(f))
                .OrderByDescending(f => f.Length)
                .Take(10)
                .ToList();

            var recentFiles = allFiles
                .Select(f => new FileInfo(f))
                .OrderByDescending(f => f.LastWriteTime)
                .Take(10)
                .ToList();

            // =============================
            // CREATE MARKDOWN
            // =============================

            var md = new System.Text.StringBuilder();

            // Trimming first keeps a path typed with a trailing separator from giving an empty
            // name: "C:\proj\" becomes "C:\proj", whose file name is "proj".
            md.AppendLine($"# Project Summary: {Path.GetFileName(Path.TrimEndingDirectorySeparator(folderPath))}");
            md.AppendLine();
            md.AppendLine($"- Total Folders: {allDirectories.Length}");
            md.AppendLine($"- Total Files: {allFiles.Length}");
            md.AppendLine();
            md.AppendLine("## File Counts by Extension");

            foreach (var kv in extensionCounts)
            {
                md.AppendLine($"- `{kv.Key}`: {kv.Value}");
            }

            md.AppendLine();
            md.AppendLine("## Top 10 Largest Files");
            foreach (var file in topLargestFiles)
            {
                // Integer division rounds down, so 1500 bytes shows as 1 KB and anything under
                // 1024 bytes shows as 0 KB.
                md.AppendLine($"- `{file.Name}` ({file.Length / 1024} KB)");
            }

            md.AppendLine();
            md.AppendLine("## 10 Most Recently Modified Files");
            foreach (var file in recentFiles)
            {
                md.AppendLine($"- `{file.Name}` (Last Modified: {file.LastWriteTime})");
            }

            // =============================
            // SAVE SUMMARY
            // =============================

            string reportPath = Path.Combine(folderPath, "ProjectSummary.md");
            // Any existing summary is overwritten. Because the scan runs first, a summary left by
            // an earlier run is counted in this one.
            await File.WriteAllTextAsync(reportPath, md.ToString());

            await context.ChatService.SendBotMessageAsync($"✅ Project summary generated: `{reportPath}`");
        }
    }
}
