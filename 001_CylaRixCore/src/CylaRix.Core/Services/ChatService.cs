using CylaRix.Core.Contracts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CylaRix.Core.Services
{
    public class ChatService : IChatService
    {
        public event Action<string> OnBotMessage;
        public event Action<string, string> OnBotMessageUpdated;

        private readonly Queue<TaskCompletionSource<string>> _waitingResponses = new();
        private readonly Dictionary<string, string> _dynamicMessages = new();

        public Task SendBotMessageAsync(string message)
        {
            OnBotMessage?.Invoke(message);
            return Task.CompletedTask;
        }

        public Task UpdateBotMessageAsync(string messageId, string message)
        {
            _dynamicMessages[messageId] = message;
            OnBotMessageUpdated?.Invoke(messageId, message);
            return Task.CompletedTask;
        }

        public Task<string> WaitForUserResponseAsync()
        {
            var tcs = new TaskCompletionSource<string>();
            _waitingResponses.Enqueue(tcs);
            return tcs.Task;
        }

        public Task ReceiveUserInput(string userInput)
        {
            if (_waitingResponses.TryDequeue(out var tcs))
                tcs.SetResult(userInput);
            return Task.CompletedTask;
        }
    }
}
