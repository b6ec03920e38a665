/*
 * Contract for async string key-value settings; GetAsync may return null, and keys can be cleared
 * singly or all together.
 */
using System.Threading.Tasks;

namespace CylaRix.Core.Contracts
{
    public interface ISettingsStorage
    {
        Task SetAsync(string key, string value);
        Task<string?> GetAsync(string key);
        Task ClearAsync(string key);
        Task ClearAllAsync();
    }
}
