// Stand-ins for the servers that CylaRix talks to and that can't be had on this machine:
// - Ollama's API at http://localhost:11434: POST /api/generate streams the prompt back, word by word, as Ollama's NDJSON;
//   like a model, it sends each run of spaces or line breaks as a token of its own.
// - An SMTP server on localhost:2525 with STARTTLS (protocol handled by the SmtpServer package): each message is saved as an .eml file.
// - FlightAware's site at https://127.0.0.1:8443: a search page and one page per flight of stubs/flights.json.
// It also links stubs/chromium where PuppeteerSharp's BrowserFetcher looks for its downloaded browsers.
// Run from the repository root with one argument, the folder for its certificate (localhost.pem) and mail/.
using System.Buffers;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.RegularExpressions;
using PuppeteerSharp;
using PuppeteerSharp.BrowserData;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

var folder = args[0];
var mailFolder = Directory.CreateDirectory(Path.Combine(folder, "mail")).FullName;

using var key = RSA.Create(2048);
var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var names = new SubjectAlternativeNameBuilder();
names.AddDnsName("localhost");
request.CertificateExtensions.Add(names.Build());
var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
File.WriteAllText(Path.Combine(folder, "localhost.pem"), certificate.ExportCertificatePem());

foreach (var output in new[] { "src/CylaRix.App/bin/Debug/net10.0", "tests/CylaRix.Tests/bin/Debug/net10.0" })
    foreach (var browser in new[] { SupportedBrowser.Chrome, SupportedBrowser.ChromeHeadlessShell })
    {
        var fetcher = new BrowserFetcher(new BrowserFetcherOptions { Browser = browser, Path = Path.GetFullPath(output) });
        var executable = fetcher.GetExecutablePath(Chrome.DefaultBuildId);
        Directory.CreateDirectory(Path.GetDirectoryName(executable)!);
        File.Delete(executable);
        File.CreateSymbolicLink(executable, Path.GetFullPath("stubs/chromium"));
    }

var smtpOptions = new SmtpServerOptionsBuilder()
    .ServerName("localhost")
    .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, 2525)).Certificate(certificate))
    .Build();
var smtpServices = new SmtpServer.ComponentModel.ServiceProvider();
smtpServices.Add(new EmlFileStore(mailFolder));
_ = new SmtpServer.SmtpServer(smtpOptions, smtpServices).StartAsync(CancellationToken.None);
Console.WriteLine($"SMTP stand-in saves mail in {mailFolder}");

var flights = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText("stubs/flights.json"))!;

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.ListenLocalhost(11434);
    kestrel.Listen(IPAddress.Loopback, 8443, listen => listen.UseHttps(certificate));
});
var app = builder.Build();

app.MapPost("/api/generate", async (HttpContext http) =>
{
    var generate = await http.Request.ReadFromJsonAsync<JsonElement>();
    // The model name is only echoed back; Ollama itself rejects a model it hasn't pulled.
    var model = generate.GetProperty("model").GetString();
    http.Response.ContentType = "application/x-ndjson";
    foreach (var word in Regex.Split(generate.GetProperty("prompt").GetString()!, @"(?<=\s)(?=\S)|(?<=\S)(?=\s)"))
    {
        await http.Response.WriteAsync(JsonSerializer.Serialize(new { model, response = word, done = false }) + "\n");
        await http.Response.Body.FlushAsync();
    }
    // This last line carries no response, context or timing fields, which Ollama's final line
    // does.
    await http.Response.WriteAsync(JsonSerializer.Serialize(new { model, done = true }) + "\n");
});

app.MapGet("/", () => Results.Content(
    "<html><body><form action=\"/live/flight\"><input data-testid=\"search-input\" name=\"q\"></form></body></html>", "text/html"));

app.MapGet("/live/flight", (string q) => Results.Content(
    flights.TryGetValue(q.Trim().ToUpper(), out var flight)
        ? $"<html><body><div class=\"flightPageContainer\">{string.Concat(flight.Select(detail => $"<p>{detail.Key}: {WebUtility.HtmlEncode(detail.Value)}</p>"))}</div></body></html>"
        : "<html><body><p>Unknown flight.</p></body></html>",
    "text/html"));

app.Run();

class EmlFileStore(string folder) : MessageStore
{
    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        await File.WriteAllBytesAsync(Path.Combine(folder, $"{Guid.NewGuid()}.eml"), buffer.ToArray(), cancellationToken);
        return SmtpResponse.Ok;
    }
}
