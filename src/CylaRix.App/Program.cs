/*
 * Runs a console menu of eight tasks. Each pick gets a fresh chat service, a cancellation source
 * and its own JSON settings file. Lines typed while the task runs go to its chat as answers. Only
 * one console read is pending at a time, shared by the menu and the chat, and a finished task
 * returns control to the menu.
 */
using CylaRix.Core.Contracts;
using CylaRix.Core.Services;
using CylaRix.Tasks.AIPromptCreatorTask;
using CylaRix.Tasks.AISqlDatabaseAnalyzerTask;
using CylaRix.Tasks.FlightCheckerStatusTask;
using CylaRix.Tasks.ProjectSummaryTask;
using CylaRix.Tasks.RenameFilesInFolderTask;
using CylaRix.Tasks.RewriteContentTask;
using CylaRix.Tasks.SendMailTask;
using CylaRix.Tasks.SummarizeTextTask;

ITask[] tasks =
{
    new AIPromptCreatorTask(), new AISqlDatabaseAnalyzerTask(), new FlightAwareFlightDetailsTask(), new ProjectSummaryTask(),
    new RenameFilesInFolderTask(), new RewriteContentTask(), new SendMailTask(), new SummarizeTextTask()
};
// Settings live in a CylaRix folder under the user's application data, one file per task type
// name.
var settingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "CylaRix");

// Ctrl+C cancels the running task; a second one, or one at the list, ends the program.
CancellationTokenSource? running = null;
Console.CancelKeyPress += (_, e) =>
{
    // This is true only while a run exists and hasn't been canceled yet, which keeps the process
    // alive; when running is null or already canceled it stays false, and Ctrl+C ends the program.
    e.Cancel = running is { IsCancellationRequested: false };
    running?.Cancel();
};

// The read starts once here and restarts only after its line is taken, so a line typed during a
// task is never lost to a second concurrent read.
var line = Task.Run(Console.ReadLine);
while (true)
{
    Console.WriteLine("CylaRix tasks:");
    for (int i = 0; i < tasks.Length; i++)
        Console.WriteLine($"{i + 1}. {tasks[i].GetType().Name}");
    Console.WriteLine("Choose a task by number, or type exit:");

    var choice = await line;
    // A null line means standard input has ended, which also ends the menu.
    if (choice is null || choice.Trim() == "exit")
        return;
    // This restarts before the choice is checked, so the next line is read whether or not this one
    // is a valid number.
    line = Task.Run(Console.ReadLine);
    if (!int.TryParse(choice, out var number) || number < 1 || number > tasks.Length)
    {
        Console.WriteLine("Unknown choice.");
        continue;
    }

    var task = tasks[number - 1];
    var chatService = new ChatService();
    chatService.OnBotMessage += Console.WriteLine;
    // A message that is updated in place grows on its line; an update that doesn't continue it starts a new line.
    var updated = "";
    chatService.OnBotMessageUpdated += (_, message) =>
    {
        // For example, after "Bot: Re" an update "Bot: Rewrite" writes only "write", while an
        // update that doesn't start with the previous text begins on a new line.
        Console.Write(message.StartsWith(updated) ? message[updated.Length..] : "\n" + message);
        updated = message;
    };
    running = new CancellationTokenSource();
    var context = new TaskContext(chatService, running.Token);
    var settingsStorage = new JsonFileSettingsStorage(Path.Combine(settingsFolder, task.GetType().Name + ".json"));
    var run = task.ExecuteAsync(context, new OllamaAIService(), settingsStorage);

    // Forwarding stops once the task completes or input ends; a read still pending when the task
    // finishes stays in line and becomes the next menu choice.
    while (await Task.WhenAny(run, line) == line && await line is { } input)
    {
        line = Task.Run(Console.ReadLine);
        await chatService.ReceiveUserInput(input);
    }

    // Ends a line left open by in-place updates before the menu is printed.
    if (updated != "")
        Console.WriteLine();
    try
    {
        await run;
    }
    catch (Exception ex)
    {
        // Failures, including cancellation, are printed and the menu comes back.
        Console.WriteLine(ex.Message);
    }
    // With no run, the next Ctrl+C ends the program.
    running = null;
}
