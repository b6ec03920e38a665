/*
 * Tests the settings file storage, the question handling of TaskContext and ChatService without
 * any server, and the project summary's check of its folder.
 */
using CylaRix.Core.Services;
using CylaRix.Tasks.ProjectSummaryTask;
using Xunit;

namespace CylaRix.Tests;

public class CoreTests
{
    [Fact]
    public async Task SettingsStorageKeepsValuesOnDiskAndClearsThem()
    {
        var file = Path.Combine(TaskRunner.NewFolder(), "store.json");
        var first = new JsonFileSettingsStorage(file);
        await first.SetAsync("host", "smtp.example.com");
        await first.SetAsync("port", "587");

        // A second instance on the same file reads values written by the first, since each call
        // reloads the file.
        var second = new JsonFileSettingsStorage(file);
        Assert.Equal("smtp.example.com", await second.GetAsync("host"));
        Assert.Null(await second.GetAsync("missing"));

        // Clearing through one instance is seen by the other, and the other key survives.
        await second.ClearAsync("host");
        Assert.Null(await first.GetAsync("host"));
        Assert.Equal("587", await first.GetAsync("port"));

        // ClearAllAsync removes the file, so even a new instance finds nothing.
        await second.ClearAllAsync();
        Assert.Null(await new JsonFileSettingsStorage(file).GetAsync("port"));
    }

    [Fact]
    public async Task AskUserAsyncAnswersFromStoredInputsAndDefaults()
    {
        var chatService = new ChatService();
        var asked = new List<string>();
        chatService.OnBotMessage += asked.Add;
        var context = new TaskContext(chatService);
        context.SetInput("folderPath", "/tmp");

        // A stored input under the same key answers without sending the question.
        Assert.Equal("/tmp", await context.AskUserAsync("Folder?", "folderPath"));
        Assert.Empty(asked);

        var port = context.AskUserAsync("Port?", "port", "25");
        // A blank answer takes the default "25", the question shows that default, and the chosen
        // value is stored as input.
        await chatService.ReceiveUserInput(" ");
        Assert.Equal("25", await port);
        Assert.Equal("Port? (default: 25)", Assert.Single(asked));
        Assert.Equal("25", context.GetInput("port"));
    }

    [Fact]
    public async Task CancellingAQuestionSendsTaskCanceledThrowsAndLeavesTheNextAnswerToTheNextQuestion()
    {
        var chatService = new ChatService();
        var messages = new List<string>();
        chatService.OnBotMessage += messages.Add;
        using var cancellation = new CancellationTokenSource();

        var answer = new TaskContext(chatService, cancellation.Token).AskUserAsync("Text?");
        // Canceling while the question waits makes it throw and adds "Task canceled." to the chat.
        cancellation.Cancel();

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => answer);
        Assert.Equal(new[] { "Text?", "Task canceled." }, messages);

        // The canceled question must not take the next input: a new question on the same chat gets
        // "Ada", and WaitAsync turns a hang into a failure after ten seconds.
        var next = new TaskContext(chatService).AskUserAsync("Name?");
        await chatService.ReceiveUserInput("Ada");
        Assert.Equal("Ada", await next.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task ProjectSummaryRefusesAMissingFolder()
    {
        // The only answer is a path that doesn't exist.
        var messages = await TaskRunner.RunAsync(new ProjectSummaryTask(), TaskRunner.NewStorage(), "/no/such/folder");

        Assert.Equal("❌ Invalid folder path. Task cancelled.", messages[^1]);
    }
}
