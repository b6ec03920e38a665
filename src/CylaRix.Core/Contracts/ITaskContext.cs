/*
 * Contract for a task's conversation state: it asks the user through the chat service, keeps
 * answers as keyed inputs and carries the cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CylaRix.Core.Contracts
{
    public interface ITaskContext
    {
        IChatService ChatService { get; }
        Task<string> AskUserAsync(string prompt, string? inputKey = null, string? defaultValue = null);
        void SetInput(string key, string value);
        string? GetInput(string key);
        CancellationToken CancellationToken { get; }
    }
}
