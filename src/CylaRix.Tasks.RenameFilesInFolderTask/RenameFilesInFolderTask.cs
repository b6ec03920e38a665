/*
 * Renames text files under a user-chosen folder tree to short names that an AI service derives
 * from each file's opening content. ExecuteAsync asks for a folder and an optional naming style,
 * then collects matching files recursively. For each file it reads a preview, builds a prompt and
 * joins the streamed reply. It then sanitizes that reply, cuts it to three underscore-separated
 * words, picks a free path and moves the file. Progress and per-file failures go to the chat
 * service, and a failure on one file does not stop the others.
 */
using CylaRix.Core.Contracts;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace CylaRix.Tasks.RenameFilesInFolderTask
{
    public class RenameFilesInFolderTask : ITask
    {
        // Text-based files only
        private readonly string[] _supportedExtensions = new[]
        { ".cs", ".vb", ".sql", ".js", ".ts", ".java", ".py", ".cpp", ".c", ".h",
          ".hpp", ".txt", ".md", ".csv", ".json", ".xml", ".yml", ".yaml", ".html", ".css" };

        public async Task ExecuteAsync(ITaskContext context, IAIService aiService, ISettingsStorage settingsStorage)
        {
            // Step 1: Ask user for root folder
            string folderPath = await context.AskUserAsync("Enter root folder path:", "folderPath", null);

            // An empty or nonexistent path ends the task before any scan or AI call.
            if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
            {
                await context.ChatService.SendBotMessageAsync("❌ Invalid folder path. Task cancelled.");
                return;
            }

            // Optional: naming style parameter
            string namingStyle = await context.AskUserAsync("Optional naming style/pattern:", "namingStyle", null);

            // Step 2: Scan folder recursively
            await context.ChatService.SendBotMessageAsync($"🧠 Scanning supported files recursively in {folderPath}...");
            // The file list is taken once, before any rename, so renamed files are never revisited
            // in this run.
            var files = Directory.GetFiles(folderPath, "*.*", SearchOption.AllDirectories);
            // The match is on the end of the full path, ignoring case, so "Notes.TXT" is kept.
            files = Array.FindAll(files, f => Array.Exists(_supportedExtensions, ext => f.EndsWith(ext, StringComparison.OrdinalIgnoreCase)));

            if (files.Length == 0)
            {
                await context.ChatService.SendBotMessageAsync("⚠ No supported files found.");
                return;
            }

            await context.ChatService.SendBotMessageAsync($"🔹 Found {files.Length} files. Starting AI semantic 3-word renaming...");

            // Increments only after a successful move and seeds the numeric suffix in
            // GetUniqueFilePath, so the third successful rename that collides first tries "_3".
            int counter = 1;

            foreach (var file in files)
            {
                // Sits outside the try so cancellation escapes the loop instead of being reported
                // as a failed rename.
                context.CancellationToken.ThrowIfCancellationRequested();

                try
                {
                    string extension = Path.GetExtension(file);
                    string originalName = Path.GetFileName(file);

                    // Read file content preview
                    string contentPreview = await ReadFilePreviewAsync(file);

                    // Build AI prompt for semantic naming
                    string prompt = $@"You are an AI assistant that generates **semantic, meaningful filenames**.
File type: {extension}
Original filename: {originalName}
Content preview (first lines):
{contentPreview}
Naming style: {(string.IsNullOrWhiteSpace(namingStyle) ? "descriptive, concise" : namingStyle)}
Generate a filename with **maximum 3 words**, capturing the semantic meaning.
Return filename only, without extension, quotes, or extra explanation.";

                    // Call AI
                    StringBuilder generatedName = new StringBuilder();

                    await foreach (string chunk in aiService.GenerateTextAsync(prompt, context.CancellationToken))
                    {
                        generatedName.Append(chunk);
                    }

                    // Sanitizing runs before the empty check, so a reply made only of invalid
                    // characters is skipped.
                    string cleanName = SanitizeFileName(generatedName.ToString().Trim());

                    if (string.IsNullOrWhiteSpace(cleanName))
                    {
                        await context.ChatService.SendBotMessageAsync($"⚠ Skipped {originalName} (AI returned empty name)");
                        continue;
                    }

                    // Limit to 3 words
                    cleanName = LimitToThreeWords(cleanName);

                    // Ensure unique path
                    string directory = Path.GetDirectoryName(file)!;
                    // The original extension is reused, so only the base name changes.
                    string newFullPath = GetUniqueFilePath(directory, cleanName, extension, counter);

                    // Rename file
                    File.Move(file, newFullPath);

                    await context.ChatService.SendBotMessageAsync($"✔ {originalName} → {Path.GetFileName(newFullPath)}");
                    counter++;
                }
                catch (Exception ex)
                {
                    // Any exception, including one from File.Move, is reported and the loop moves
                    // on to the next file.
                    await context.ChatService.SendBotMessageAsync($"❌ Failed to rename {Path.GetFileName(file)}: {ex.Message}");
                }
            }

            await context.ChatService.SendBotMessageAsync("✅ Recursive AI 3-word semantic renaming completed.");
        }

        // Read first 3000 chars for prompt context
        private async Task<string> ReadFilePreviewAsync(string filePath)
        {
            try
            {
                using (var reader = new StreamReader(filePath))
                {
                    // One read call returns up to 3000 characters, and a shorter file yields its
                    // whole text.
                    char[] buffer = new char[3000];
                    int read = await reader.ReadAsync(buffer, 0, buffer.Length);
                    return new string(buffer, 0, read);
                }
            }
            catch
            {
                // If the file cannot be read, the prompt still gets the filename as context.
                return $"Filename: {Path.GetFileName(filePath)}";
            }
        }

        // Sanitize invalid characters and trim spaces
        private string SanitizeFileName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c.ToString(), "");

            // Each whitespace run becomes one underscore, for example "Order Total  Calc" becomes
            // "Order_Total_Calc".
            return System.Text.RegularExpressions.Regex.Replace(name, @"\s+", "_").Trim();
        }

        // Limit to 3 words
        private string LimitToThreeWords(string input)
        {
            // Underscores from the AI reply count as word breaks too, and empty pieces are
            // dropped, so "a__b_c_d" becomes "a_b_c".
            var words = input.Split('_', StringSplitOptions.RemoveEmptyEntries);
            var limited = Math.Min(words.Length, 3);
            return string.Join("_", words, 0, limited);
        }

        // Ensure unique file name
        private string GetUniqueFilePath(string folder, string baseName, string extension, int counter)
        {
            string newPath = Path.Combine(folder, baseName + extension);
            int i = counter;

            // A name equal to the file's current name also counts as taken. For example, with
            // counter 2 and "Foo.cs" present, it tries "Foo_2.cs", then "Foo_3.cs", until a path
            // is free.
            while (File.Exists(newPath))
            {
                newPath = Path.Combine(folder, $"{baseName}_{i}{extension}");
                i++;
            }

            return newPath;
        }
    }
}
