/*
 * Returns one fixed GUID, parsed anew from a constant string on each call.
 */
using System;

namespace ZenriVio
{
  class ExportedFunctions
  {
    public static Guid GetAcquisitionCLSID()
    {
      return new Guid("B33E9DB4-C01F-4AAA-A9AE-B75FB0025D62");
    }
  }
}
