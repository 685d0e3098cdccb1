namespace DalviLio {
  /// <summary>
  /// Any object the factory hands out and keeps in its cache under the store UID.
  /// </summary>
  public interface IDalviLioObject {
  }
}
