using CylaRix.Core.Contracts;
using System;
using System.Text;
using System.Threading.Tasks;

namespace CylaRix.Tasks.RewriteContentTask;

public class RewriteContentTask : ITask
{
    /// <summary>
    /// A blank or whitespace-only style leaves the style clause out of the prompt. Only the AI
    /// stream gets the cancellation token.
    /// </summary>
    public async Task ExecuteAsync(ITaskContext context, IAIService aiService, ISettingsStorage settingsStorage)
    {
        // Step 1: Get the original text
        var originalText = await context.AskUserAsync("Please provide the text you want to rewrite:", "originalText");

        // Step 2: Get optional style
        var style = await context.AskUserAsync("Do you want a specific style or tone? (optional)", "style");

        // Step 3: Build the prompt
        var prompt = $"Rewrite the following text{(string.IsNullOrWhiteSpace(style) ? "" : $" in {style} style")}:\n\n{originalText}";

        var finalText = new StringBuilder();

        // Initial streaming message
        await context.ChatService.SendBotMessageAsync("Bot: ...");

        // Step 4: Stream AI response chunk by chunk, sending the accumulated text each time
        await foreach (var chunk in aiService.GenerateTextAsync(prompt, context.CancellationToken))
        {
            finalText.Append(chunk);
            // Each message carries the whole text so far, not just the new chunk: chunks "Hel"
            // then "lo" send "Bot: Hel" then "Bot: Hello".
            await context.ChatService.SendBotMessageAsync($"Bot: {finalText.ToString()}");
        }

        // Final completion message
        await context.ChatService.SendBotMessageAsync($"Bot: ✅ Rewritten content complete:\n{finalText.ToString()}");
    }
}
