/*
 * Contract for a chat channel where bot messages go out through events and callers await the next
 * user input, which ReceiveUserInput delivers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CylaRix.Core.Contracts
{
    public interface IChatService
    {
        event Action<string> OnBotMessage;
        event Action<string, string> OnBotMessageUpdated;
        Task SendBotMessageAsync(string message);
        Task UpdateBotMessageAsync(string messageId, string message);
        Task<string> WaitForUserResponseAsync(CancellationToken cancellationToken = default);
        Task ReceiveUserInput(string userInput);
    }
}
