/*
 * Collects SMTP settings and one message through chat prompts, then sends the message over SSL.
 * Stored values seed the prompts: the host can be reused, and port, username and password are
 * passed to AskUserAsync as defaults. Settings are written back only after a successful send, so a
 * failed or canceled run leaves the store unchanged, or cleared after a reset. Exceptions are
 * reported as chat messages instead of propagating.
 */
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using CylaRix.Core.Contracts;

namespace CylaRix.Tasks.SendMailTask;

public class SendMailTask : ITask
{
    public async Task ExecuteAsync(ITaskContext context, IAIService aiService, ISettingsStorage settingsStorage)
    {
        try
        {
            // --- SMTP host handling with choice ---
            string? existingHost = await settingsStorage.GetAsync("host");
            string host;

            if (!string.IsNullOrWhiteSpace(existingHost))
            {
                string choice = await context.AskUserAsync($"Stored SMTP Host found: {existingHost}. Do you want to use it or reset? (use/reset)", "hostChoice", null);

                // Any answer other than reset (trimmed, case-insensitive) keeps the stored host,
                // so "yes" or "Use" falls through to the else branch.
                if (choice.Trim().ToLower() == "reset")
                {
                    // This wipes every stored setting, not just the host, so the port, username
                    // and password prompts below get empty defaults.
                    await settingsStorage.ClearAllAsync();
                    await context.ChatService.SendBotMessageAsync("✅ SMTP configuration cleared.");
                    host = await context.AskUserAsync("Enter SMTP Host:", "host", null);
                }
                else
                {
                    host = existingHost;
                }
            }
            else
            {
                host = await context.AskUserAsync("Enter SMTP Host:", "host", null);
            }

            // --- Port ---
            string portStr = await context.AskUserAsync("Enter SMTP Port:", "port", await settingsStorage.GetAsync("port") ?? "");

            // --- Username ---
            string username = await context.AskUserAsync("Enter Username:", "username", await settingsStorage.GetAsync("username") ?? "");

            // --- Password ---
            string password = await context.AskUserAsync("Enter Password:", "password", await settingsStorage.GetAsync("password") ?? "");

            // --- Recipient, subject, body ---
            string to = await context.AskUserAsync("Enter recipient email:", "to", null);
            string subject = await context.AskUserAsync("Enter subject:", "subject", null);
            string body = await context.AskUserAsync("Enter message body:", "body", null);

            // Checked once after all prompts, so a cancellation during them ends in the "Task
            // canceled." message.
            context.CancellationToken.ThrowIfCancellationRequested();

            // A non-numeric answer such as "25a" stops here, before anything is saved.
            if (!int.TryParse(portStr, out int port))
            {
                await context.ChatService.SendBotMessageAsync("Invalid port number.");
                return;
            }

            // --- SMTP client setup ---
            using var client = new SmtpClient(host, port)
            {
                Credentials = new System.Net.NetworkCredential(username, password),
                EnableSsl = true
            };

            // The username doubles as the sender address; if MailMessage can't parse it, it throws
            // and the general catch reports it.
            var mail = new MailMessage(username, to, subject, body);
            // The token only keeps the blocking Send from starting; once started, it runs to
            // completion or throws.
            await Task.Run(() => client.Send(mail), context.CancellationToken);

            await context.ChatService.SendBotMessageAsync("Email sent successfully!");

            // --- Save SMTP settings for future runs ---
            await settingsStorage.SetAsync("host", host);
            await settingsStorage.SetAsync("port", portStr);
            await settingsStorage.SetAsync("username", username);
            await settingsStorage.SetAsync("password", password);
        }
        catch (OperationCanceledException)
        {
            await context.ChatService.SendBotMessageAsync("Task canceled.");
        }
        catch (Exception ex)
        {
            await context.ChatService.SendBotMessageAsync($"Failed to send email: {ex.Message}");
        }
    }
}
