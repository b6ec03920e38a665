/*
 * Streams text from an Ollama server through OllamaSharp, using the model chosen at construction.
 * Each non-empty response fragment is yielded as soon as it arrives.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using OllamaSharp;
using OllamaSharp.Models;
using CylaRix.Core.Contracts;

namespace CylaRix.Core.Services
{
    public class OllamaAIService : IAIService
    {
        private readonly OllamaApiClient _client;
        private readonly string _model;

        public OllamaAIService(string model = "llama3.1:8b")
        {
            _client = new OllamaApiClient("http://localhost:11434");
            _model = model;
        }
        /// <summary>
        /// EnumeratorCancellation lets a token supplied through WithCancellation on the enumerable
        /// also reach the streaming request.
        /// </summary>
        public async IAsyncEnumerable<string> GenerateTextAsync(string prompt, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var request = new GenerateRequest
            {
                Model = _model,
                Prompt = prompt,
                Stream = true
            };

            await foreach (var streamEvent in _client.GenerateAsync(request, cancellationToken))
            {
                // Null events and events without text are skipped, so callers receive only
                // non-empty fragments.
                if (!string.IsNullOrEmpty(streamEvent?.Response))
                    yield return streamEvent.Response;
            }
        }
    }

}
