/*
 * Asks the user for a flight number, searches for it on FlightAware in a headless Chromium page,
 * scrapes the text of the resulting flight page and sends an AI-written summary back to the chat.
 * Every reply goes through the context's chat service. The AI service's streamed chunks are joined
 * into one message. Exceptions thrown inside the try block are reported in chat instead of
 * propagating.
 */
using System.Text;
using PuppeteerSharp;
using CylaRix.Core.Contracts;

namespace CylaRix.Tasks.FlightCheckerStatusTask
{
    public class FlightAwareFlightDetailsTask : ITask
    {
        public async Task ExecuteAsync(ITaskContext context, IAIService aiService, ISettingsStorage settingsStorage)
        {
            // Ask the user for a flight number
            var flightNumber = await context.AskUserAsync("Enter the flight number (e.g., HV1234):", "flightNumber");
            // Null, empty or whitespace-only input ends the task after one message, before any
            // browser is launched.
            if (string.IsNullOrWhiteSpace(flightNumber))
            {
                await context.ChatService.SendBotMessageAsync("❌ Flight number cannot be empty.");
                return;
            }

            // Normalizes input so the search, prompt and replies all use one form, e.g. " hv1234 "
            // becomes "HV1234".
            flightNumber = flightNumber.Trim().ToUpper();
            await context.ChatService.SendBotMessageAsync($"🌍 Searching FlightAware for `{flightNumber}`...");

            try
            {
                // Download Chromium if not already available
                var browserFetcher = new BrowserFetcher();
                // Runs before launching because LaunchAsync needs a local Chromium executable to
                // start.
                await browserFetcher.DownloadAsync();

                var launchOptions = new LaunchOptions { Headless = true };
                // These using declarations dispose the page and then the browser when the try
                // block exits, including on early return or exception.
                using var browser = await Puppeteer.LaunchAsync(launchOptions);
                using var page = await browser.NewPageAsync();

                // Load FlightAware homepage
                await page.GoToAsync("https://www.flightaware.com/", WaitUntilNavigation.Networkidle2);

                // Simulate searching
                await page.TypeAsync("input[data-testid='search-input']", flightNumber);
                await page.Keyboard.PressAsync("Enter");

                // Wait for navigation away from homepage
                await page.WaitForNavigationAsync(new NavigationOptions
                {
                    Timeout = 30000, // 30 seconds
                    WaitUntil = new[] { WaitUntilNavigation.Networkidle0 }
                });

                // Wait for a key element on the flight page
                await page.WaitForSelectorAsync("div.flightPageContainer", new WaitForSelectorOptions { Timeout = 30000 });

                // Extract main flight info
                var detailsText = await page.EvaluateExpressionAsync<string>("document.querySelector('div.flightPageContainer').innerText");

                if (string.IsNullOrWhiteSpace(detailsText))
                {
                    await context.ChatService.SendBotMessageAsync("⚠ Could not extract flight details.");
                    return;
                }

                // Summarize the details via AI
                var prompt = $@"
You are an assistant. Summarize the following FlightAware flight details for a user concisely:

Flight Number: {flightNumber}

Details:
{detailsText[..Math.Min(5000, detailsText.Length)]}
";
                // The prompt above holds at most the first 5000 characters of the page text, so an
                // 8000-character page is cut to 5000. The summary is sent only after the whole
                // stream has finished.
                var summaryBuilder = new StringBuilder();
                await foreach (var chunk in aiService.GenerateTextAsync(prompt, context.CancellationToken))
                    summaryBuilder.Append(chunk);

                var summary = summaryBuilder.ToString().Trim();

                await context.ChatService.SendBotMessageAsync($"✈ Flight Summary for {flightNumber}:\n\n{summary}");
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the user, so a cancelled stream or a
                // timed-out wait also ends up here.
                await context.ChatService.SendBotMessageAsync($"❌ Error: {ex.Message}");
            }
        }
    }
}
