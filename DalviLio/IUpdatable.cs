/*
 * Saves an object's changes asynchronously; callers should await the returned task.
 */
using System.Threading.Tasks;

namespace DalviLio {
  public interface IUpdatable {
    Task UpdateAsync();
  }
}
