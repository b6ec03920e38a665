/*
 * Holds one task run's state: a chat service, a cancellation token and named inputs. AskUserAsync
 * returns a stored input when there is one. Otherwise it posts the question and waits for the next
 * chat reply or for cancellation. It then applies the default and stores the answer under its key,
 * so a later ask with that key skips the user.
 */
using CylaRix.Core.Contracts;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CylaRix.Core.Services
{
    public class TaskContext : ITaskContext
    {
        public IChatService ChatService { get; }

        public CancellationToken CancellationToken => _cancellationToken;
        private readonly Dictionary<string, string> _inputs = new();
        private readonly CancellationToken _cancellationToken;

        public TaskContext(IChatService chatService, CancellationToken cancellationToken = default)
        {
            ChatService = chatService;
            _cancellationToken = cancellationToken;
        }

        public void SetInput(string key, string value)
        {
            _inputs[key] = value;
        }

        public string? GetInput(string key)
        {
            return _inputs.TryGetValue(key, out var value) ? value : null;
        }

        public async Task<string> AskUserAsync(string prompt, string inputKey = null, string defaultValue = null)
        {
            // A stored answer, whether set by SetInput or by an earlier ask, is returned without
            // sending any message.
            if (!string.IsNullOrEmpty(inputKey) && _inputs.ContainsKey(inputKey))
                return _inputs[inputKey];

            string question = string.IsNullOrWhiteSpace(defaultValue) ? prompt : $"{prompt} (default: {defaultValue})";
            await ChatService.SendBotMessageAsync(question);

            try
            {
                var responseTask = ChatService.WaitForUserResponseAsync(_cancellationToken);
                // Task.Delay with an infinite timeout finishes only when the token is canceled, so
                // the delay winning the race means the task was canceled.
                if (await Task.WhenAny(responseTask, Task.Delay(Timeout.Infinite, _cancellationToken)) == responseTask)
                {
                    string response = await responseTask;
                    // A blank reply takes the default. For example, the reply "" with default "en"
                    // gives "en", and "en" is then stored under the key.
                    if (string.IsNullOrWhiteSpace(response) && !string.IsNullOrEmpty(defaultValue))
                        response = defaultValue;

                    if (!string.IsNullOrEmpty(inputKey))
                        _inputs[inputKey] = response;

                    return response;
                }
                throw new OperationCanceledException("Task was canceled.");
            }
            catch (OperationCanceledException)
            {
                await ChatService.SendBotMessageAsync("Task canceled.");
                throw;
            }
        }
    }
}
