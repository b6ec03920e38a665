/*
 * Sends mail through a local SMTP server on port 2525 that writes each message as an .eml file
 * under STANDINS_DIR/mail. Also checks what the send task keeps in its settings storage between
 * runs.
 */
using CylaRix.Tasks.SendMailTask;
using Xunit;

namespace CylaRix.Tests;

// These run against the SMTP stand-in of stubs/ (stubs/with-standins dotnet test).
public class SendMailTests
{
    /// <summary>
    /// SingleOrDefault throws if two files hold the subject, so each test uses a new GUID as its
    /// subject.
    /// </summary>
    private static string? FindMail(string subject) =>
        Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("STANDINS_DIR")!, "mail"))
            .Select(File.ReadAllText)
            .SingleOrDefault(mail => mail.Contains($"Subject: {subject}"));

    [Fact]
    public async Task SendMailSendsOverStartTlsAndRemembersTheSettings()
    {
        var storage = TaskRunner.NewStorage();
        var subject = Guid.NewGuid().ToString();
        var first = await TaskRunner.RunAsync(new SendMailTask(), storage,
            "localhost", "2525", "me@example.com", "secret", "you@example.com", subject, "Hello there");

        Assert.Equal("Email sent successfully!", first[^1]);
        var mail = FindMail(subject)!;
        Assert.Contains("To: you@example.com", mail);
        Assert.Contains("Hello there", mail);
        // The password answer is kept under "password" for later runs.
        Assert.Equal("secret", await storage.GetAsync("password"));

        var again = Guid.NewGuid().ToString();
        // "use" takes the stored settings, and the sender from the first run shows up as From.
        var second = await TaskRunner.RunAsync(new SendMailTask(), storage, "use", "", "", "", "other@example.com", again, "Again");

        Assert.Equal("Email sent successfully!", second[^1]);
        Assert.Contains("From: me@example.com", FindMail(again));
    }

    [Fact]
    public async Task ResetClearsTheSettingsAndABadPortSendsNothing()
    {
        var storage = TaskRunner.NewStorage();
        await storage.SetAsync("host", "localhost");
        await storage.SetAsync("port", "2525");
        var subject = Guid.NewGuid().ToString();

        // "reset" clears the preset host and port, so the task asks for both again and then gets
        // "twenty" as the port.
        var messages = await TaskRunner.RunAsync(new SendMailTask(), storage,
            "reset", "localhost", "twenty", "me@example.com", "secret", "you@example.com", subject, "Body");

        Assert.Contains("✅ SMTP configuration cleared.", messages);
        Assert.Contains("Enter SMTP Host:", messages);
        Assert.Contains("Enter SMTP Port:", messages);
        Assert.Equal("Invalid port number.", messages[^1]);
        // The invalid port is not saved, and no mail with this subject arrives.
        Assert.Null(await storage.GetAsync("port"));
        Assert.Null(FindMail(subject));
    }
}
