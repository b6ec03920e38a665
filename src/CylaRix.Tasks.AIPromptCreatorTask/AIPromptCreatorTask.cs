/*
 * Runs a chat-driven prompt workflow. It loads saved prompt templates as one JSON list from
 * settings storage, and the user either picks one by number or creates a new one. It then asks for
 * a value for each {PARAMETER} in the chosen template and streams the filled-in text through the
 * AI service, writing the growing output into a bot message. A newly created prompt is appended to
 * the loaded list, and the whole list is saved back under a single key, replacing what was stored.
 */
using CylaRix.Core.Contracts;
using System.Text;
using System.Text.Json;

namespace CylaRix.Tasks.AIPromptCreatorTask;

public class StoredPrompt
{
    public string Name { get; set; }
    public string Template { get; set; }
}

    public class AIPromptCreatorTask : ITask
    {
        /// <summary>
        /// Settings key holding the entire prompt list as one JSON array; it is read at the start
        /// of each run and overwritten by Save.
        /// </summary>
        private const string StorageKey = "cylarix_ai_prompts";

        public async Task ExecuteAsync(ITaskContext context, IAIService aiService, ISettingsStorage settingsStorage)
        {
            var json = await settingsStorage.GetAsync(StorageKey);

            // A blank stored value, or JSON that deserializes to null, gives an empty list, which
            // sends the user straight into creating a prompt.
            var prompts = !string.IsNullOrWhiteSpace(json)
                ? JsonSerializer.Deserialize<List<StoredPrompt>>(json) ?? new()
                : new List<StoredPrompt>();

            StoredPrompt selectedPrompt;

            if (prompts.Count == 0)
            {
                await context.ChatService.SendBotMessageAsync("No prompts found. Let's create one.");
                selectedPrompt = await CreatePrompt(context);
                prompts.Add(selectedPrompt);
                await Save(prompts, settingsStorage);
            }
            else
            {
                // Numbers are shown 1-based: with three prompts the menu lists 1 to 3, and the
                // reply "2" later selects prompts[1].
                var promptList = string.Join("\n",
                    prompts.Select((p, i) => $"{i + 1}. {p.Name}"));

                await context.ChatService.SendBotMessageAsync(
                    $"Select a prompt:\n{promptList}\nType number or NEW to create a prompt:");

                var choice = await context.ChatService.WaitForUserResponseAsync();

                // The reply is trimmed and upper-cased, so " new " also counts; a null reply fails
                // int.TryParse below and ends as an invalid selection.
                if (choice?.Trim().ToUpper() == "NEW")
                {
                    selectedPrompt = await CreatePrompt(context);
                    prompts.Add(selectedPrompt);
                    await Save(prompts, settingsStorage);
                }
                else if (int.TryParse(choice, out var index) && index >= 1 && index <= prompts.Count)
                {
                    selectedPrompt = prompts[index - 1];
                }
                else
                {
                    await context.ChatService.SendBotMessageAsync("Invalid selection.");
                    return;
                }
            }

            // Each distinct placeholder is asked for once, and Replace fills every occurrence:
            // "{X} and {X}" with X = 1 becomes "1 and 1".
            var parameters = PromptParameterParser.Extract(selectedPrompt.Template);
            var finalPrompt = selectedPrompt.Template;

            foreach (var param in parameters)
            {
                await context.ChatService.SendBotMessageAsync($"Enter value for {param}:");
                var value = await context.ChatService.WaitForUserResponseAsync();
                finalPrompt = finalPrompt.Replace("{" + param + "}", value);
            }

			var botMessageId = Guid.NewGuid().ToString();
			await context.ChatService.SendBotMessageAsync("Bot: Generating response...");

			var finalText = new StringBuilder();

			// Each streamed chunk is appended, and the message is rewritten with all text received
			// so far rather than only the new chunk.
			await foreach (var chunk in aiService.GenerateTextAsync(
				finalPrompt,
				context.CancellationToken))
			{
				finalText.Append(chunk);

				await context.ChatService.UpdateBotMessageAsync(
					botMessageId,
					$"Bot: {finalText}");
			}

			await context.ChatService.UpdateBotMessageAsync(
				botMessageId,
				$"Bot: ✅ Response complete:\n{finalText}");
		}

        private async Task<StoredPrompt> CreatePrompt(ITaskContext context)
        {
            await context.ChatService.SendBotMessageAsync("Enter prompt name:");
            var name = await context.ChatService.WaitForUserResponseAsync();

            await context.ChatService.SendBotMessageAsync(
                "Enter prompt template (use {PARAMETER} for variables):");
            var template = await context.ChatService.WaitForUserResponseAsync();

            return new StoredPrompt
            {
                Name = name,
                Template = template
            };
        }

        private async Task Save(List<StoredPrompt> prompts, ISettingsStorage storage)
        {
            var json = JsonSerializer.Serialize(prompts);
            await storage.SetAsync(StorageKey, json);
        }
    }
