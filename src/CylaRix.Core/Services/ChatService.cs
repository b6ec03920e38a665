/*
 * Connects task code with a chat front end. Outgoing bot messages are raised as events. Each
 * WaitForUserResponseAsync call queues a completion source, and the next ReceiveUserInput
 * completes the oldest live one.
 */
using CylaRix.Core.Contracts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CylaRix.Core.Services
{
    public class ChatService : IChatService
    {
        public event Action<string> OnBotMessage;
        public event Action<string, string> OnBotMessageUpdated;

        /// <summary>
        /// Pending waiters in call order. A waiter canceled by its token stays queued until
        /// ReceiveUserInput dequeues it and skips it.
        /// </summary>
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

        public Task<string> WaitForUserResponseAsync(CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<string>();
            cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));
            _waitingResponses.Enqueue(tcs);
            return tcs.Task;
        }

        public Task ReceiveUserInput(string userInput)
        {
            // Dequeues until one waiter accepts the input. Canceled waiters reject TrySetResult
            // and are dropped, and input that arrives with no live waiter is discarded.
            while (_waitingResponses.TryDequeue(out var tcs))
                if (tcs.TrySetResult(userInput))
                    break;
            return Task.CompletedTask;
        }
    }
}
