/*
 * Lets tests play the user. Answers are typed one by one only when the chat has a question
 * waiting, found by counting a private collection inside ChatService through reflection.
 */
using System.Collections;
using System.Reflection;
using CylaRix.Core.Contracts;
using CylaRix.Core.Services;

namespace CylaRix.Tests;

// Runs a task as the program joins it, typing each answer once the task waits for one.
// The messages come back as a chat shows them: an updated message stays one message, with its latest text.
static class TaskRunner
{
    /// <summary>
    /// If ChatService has no private instance field of this name, this holds null and the first run
    /// fails.
    /// </summary>
    private static readonly FieldInfo WaitingResponses =
        typeof(ChatService).GetField("_waitingResponses", BindingFlags.NonPublic | BindingFlags.Instance)!;

    public static async Task<List<string>> RunAsync(ITask task, ISettingsStorage settingsStorage, params string[] answers)
    {
        var chatService = new ChatService();
        var messages = new List<string>();
        // The list is locked because the task can raise messages from another thread while the
        // answer loop runs.
        chatService.OnBotMessage += message => { lock (messages) messages.Add(message); };
        var updated = new Dictionary<string, int>();
        chatService.OnBotMessageUpdated += (id, message) =>
        {
            lock (messages)
                if (updated.TryGetValue(id, out var index)) messages[index] = message;
                else { updated[id] = messages.Count; messages.Add(message); }
        };
        var waiting = (ICollection)WaitingResponses.GetValue(chatService)!;

        var run = task.ExecuteAsync(new TaskContext(chatService), new OllamaAIService(), settingsStorage);
        foreach (var answer in answers)
        {
            // Yields until a question waits; if the task has already finished, leftover answers
            // are still sent with nothing waiting.
            while (waiting.Count == 0 && !run.IsCompleted)
                await Task.Yield();
            await chatService.ReceiveUserInput(answer);
        }
        // Gives the task two minutes after the last answer, then throws TimeoutException.
        await run.WaitAsync(TimeSpan.FromMinutes(2));
        return messages;
    }

    public static string NewFolder(params (string Path, string Content)[] files)
    {
        // A new GUID folder under the temp path keeps tests apart.
        var folder = Path.Combine(Path.GetTempPath(), "cylarix-tests", Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        foreach (var (path, content) in files)
        {
            var file = Path.Combine(folder, path);
            // Paths such as "docs/c.md" need their subfolder created first.
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, content);
        }
        return folder;
    }

    public static JsonFileSettingsStorage NewStorage() => new(Path.Combine(NewFolder(), "settings.json"));
}
