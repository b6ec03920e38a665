using System;
using System.Threading.Tasks;

namespace CylaRix.Core.Contracts
{
    public interface IChatService
    {
        event Action<string> OnBotMessage;
        Task SendBotMessageAsync(string message);
        Task UpdateBotMessageAsync(string messageId, string message);
        Task<string> WaitForUserResponseAsync();
        Task ReceiveUserInput(string userInput);
    }
}
