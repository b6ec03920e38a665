using CylaRix.Core.Contracts;

namespace CylaRix.Tasks.SummarizeTextTask
{
    public class SummarizeTextTask : ITask
    {
        /// ExecuteAsync asks the user for the text to be summarized and the summary style.
        /// It then builds a prompt that tells the AI to summarize the text in that style.
        /// As the AI sends the response, the response is written in real time to the chat.
        /// The final response is sent to the chat.
        public async Task ExecuteAsync(ITaskContext context, IAIService aiService, ISettingsStorage settingsStorage)
        {
            var textToSummarize = await context.AskUserAsync("Please provide the text you want to summarize:", "text");
            // A blank answer becomes "short" through the default, so the ?? below only covers
            // null.
            var style = await context.AskUserAsync("Do you want a short, medium, or detailed summary?", "summaryStyle", "short");

            var prompt = $"Summarize the following text in a {style ?? "short"} format:\n\n{textToSummarize}";
            
            var finalText = new System.Text.StringBuilder();
            // This is a placeholder shown before the first chunk arrives.
            await context.ChatService.SendBotMessageAsync("Bot: ...");

            //Here we write the summary as the model is writing it
            await foreach (var chunk in aiService.GenerateTextAsync(prompt, context.CancellationToken))
            {
                finalText.Append(chunk);
                // Each chunk sends a new message holding all the text so far, for example "Bot:
                // Sum" then "Bot: Summar", so n chunks give n messages.
                await context.ChatService.SendBotMessageAsync($"Bot: {finalText}");            }

            //Send the final text
            await context.ChatService.SendBotMessageAsync($"Bot: ✅ Summary content complete:\n{finalText}");
        }
    }
}
