/*
 * Async store contract for items of type T keyed by string id; writes return success flags, and
 * listing can force a refresh.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorleRa
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(string id);
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
