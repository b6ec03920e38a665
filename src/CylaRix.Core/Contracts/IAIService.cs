/*
 * Contract for a generator that streams text pieces for a prompt and can be canceled.
 */
using System.Collections.Generic;
using System.Threading;

namespace CylaRix.Core.Contracts
{
    public interface IAIService
    {
        IAsyncEnumerable<string> GenerateTextAsync(string prompt, CancellationToken cancellationToken);
    }
}
