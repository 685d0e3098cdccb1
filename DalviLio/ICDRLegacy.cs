/*
 * Exposes the wrapped COM object as dynamic, so member errors surface only at run time.
 */
using System;

namespace DalviLio {
  public interface ICDRLegacy {
    dynamic GetLegacyObject();
  }
}
