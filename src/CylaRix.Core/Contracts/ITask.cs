/*
 * Contract for a runnable task given its context, text generator and settings storage.
 */
using System.Threading.Tasks;

namespace CylaRix.Core.Contracts
{
    public interface ITask
    {
        Task ExecuteAsync(ITaskContext context, IAIService aiService, ISettingsStorage settingsStorage);
    }
}
