/*
 * Deletes an object; recursion and purging are both opt-in and default to false.
 */
using System.Threading.Tasks;

namespace DalviLio {
  public interface IDeletable {
    Task DeleteAsync(bool recurse = false, bool purge = false);
  }
}
