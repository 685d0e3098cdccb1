namespace CDRDATALib {
  using System;
  using System.Runtime.InteropServices;
  
  
  /// <summary>
  /// Only the members this program uses are declared, so every member's position must match the
  /// driver's vtable. Calls go through slot order, not names, so reordering or inserting members
  /// would call the wrong driver method.
  /// </summary>
  [System.Runtime.InteropServices.ComImport]
  [System.Runtime.InteropServices.GuidAttribute("10F972B4-4235-4609-8B20-9A1806C02FDD")]
  [System.Runtime.InteropServices.TypeIdentifierAttribute]
  public interface ICDRStudy {
    
    /// <summary>
    /// Placeholder that reserves 16 vtable slots for members that are not declared here, so
    /// GetPatient lands on its real slot. Removing it or changing the count shifts every later
    /// call.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute]
    void _VtblGap1_16();
    
    /// <summary>
    /// Returns the patient record that owns this study. The result is a live COM object; releasing
    /// it is left to the runtime wrapper.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1010)]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    CDRDATALib.ICDRPatient GetPatient();
  }
  
  /// <summary>
  /// Patient record shared with the driver. Its properties are read and written through the
  /// driver's object, so a set changes the driver-side record rather than a local copy.
  /// </summary>
  [System.Runtime.InteropServices.ComImport]
  [System.Runtime.InteropServices.GuidAttribute("4484E2D5-BC91-4C57-844A-9B2ACC2E7AA1")]
  [System.Runtime.InteropServices.TypeIdentifierAttribute]
  public interface ICDRPatient {
    
    /// <summary>
    /// Strings cross as BSTR in both directions; the runtime allocates and frees the native string
    /// on each call.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1001)]
    string FirstName {
      [System.Runtime.InteropServices.DispIdAttribute(1001)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1001)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      set;
    }
    
    [System.Runtime.InteropServices.DispIdAttribute(1002)]
    string LastName {
      [System.Runtime.InteropServices.DispIdAttribute(1002)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1002)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      set;
    }
    
    /// <summary>
    /// Identifier text is passed through as-is; no format or uniqueness is enforced on this side.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1003)]
    string IDNumber {
      [System.Runtime.InteropServices.DispIdAttribute(1003)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1003)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      set;
    }
  }
  
  /// <summary>
  /// Series record. Its declared members sit among gap placeholders, so the declaration order here
  /// is fixed by the driver's vtable layout.
  /// </summary>
  [System.Runtime.InteropServices.ComImport]
  [System.Runtime.InteropServices.GuidAttribute("E38632A5-BEC0-499A-9CB5-37B3EC6C7404")]
  [System.Runtime.InteropServices.TypeIdentifierAttribute]
  public interface ICDRSeries {
    
    /// <summary>
    /// Must stay first: it occupies the interface's first own slot, ahead of the four reserved
    /// slots below.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1001)]
    string UID {
      [System.Runtime.InteropServices.DispIdAttribute(1001)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1001)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      set;
    }

    /// <summary>
    /// Reserves 4 vtable slots between UID and Modality; removing it or changing the count
    /// misroutes Modality and GetStudy.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute]
    void _VtblGap1_4();
    
    [System.Runtime.InteropServices.DispIdAttribute(1004)]
    string Modality {
      [System.Runtime.InteropServices.DispIdAttribute(1004)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1004)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      set;
    }
    
    /// <summary>
    /// Reserves 8 slots so GetStudy reaches its real position after Modality.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute]
    void _VtblGap2_8();
    
    /// <summary>
    /// Walks up from a series to its study; GetPatient on the result then reaches the patient.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1010)]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    CDRDATALib.ICDRStudy GetStudy();
  }
  
  /// <summary>
  /// Enum values are passed to the driver as plain integers, so each number must stay as declared
  /// even if the names are changed.
  /// </summary>
  [System.Runtime.InteropServices.TypeIdentifierAttribute("8d82b9c6-374c-48f9-ae2a-a51fb7f44752", "CDRDATALib.PHOTOMETRIC_REPRESENTATION")]
  public enum PHOTOMETRIC_REPRESENTATION {
    
    /// <summary>
    /// Negative sentinel, kept outside the 0-based range used by the defined representations.
    /// </summary>
    PHOTO_REP_UNDEFINED = -1,
    
    PHOTO_REP_MONOCHROME1 = 0,
    
    PHOTO_REP_MONOCHROME2 = 1,
    
    PHOTO_REP_PALETTE_COLOR = 2,
    
    PHOTO_REP_RGB = 3,
    
    PHOTO_REP_HSV = 4,
    
    PHOTO_REP_ARGB = 5,
    
    PHOTO_REP_CMYK = 6,
    
    PHOTO_REP_YBR_FULL = 7,
    
    PHOTO_REP_YBR_FULL_422 = 8,
    
    PHOTO_REP_YBR_PARTIAL_422 = 9,
    
    PHOTO_REP_YBR_RCT = 10,
    
    PHOTO_REP_YBR_ICT = 11,
  }
  
  /// <summary>
  /// One slot in a view set, describing where a captured image goes. The properties must keep their
  /// order and types to match the driver's vtable.
  /// </summary>
  [System.Runtime.InteropServices.ComImport]
  [System.Runtime.InteropServices.TypeIdentifierAttribute]
  [System.Runtime.InteropServices.GuidAttribute("46E4ACBA-6946-4E7F-BC40-63CDE045F2A5")]
  public interface ICDRViewSetItem {
    
    [System.Runtime.InteropServices.DispIdAttribute(1001)]
    string ImageUID {
      [System.Runtime.InteropServices.DispIdAttribute(1001)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1001)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      set;
    }
    
    /// <summary>
    /// The 16-bit fields below are marshalled as short; values outside -32768..32767 cannot be
    /// stored.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1002)]
    short Number {
      [System.Runtime.InteropServices.DispIdAttribute(1002)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1002)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      set;
    }
    
    [System.Runtime.InteropServices.DispIdAttribute(1003)]
    short Order {
      [System.Runtime.InteropServices.DispIdAttribute(1003)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1003)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      set;
    }
    
    [System.Runtime.InteropServices.DispIdAttribute(1004)]
    short Type {
      [System.Runtime.InteropServices.DispIdAttribute(1004)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1004)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      set;
    }
    
    /// <summary>
    /// Unlike the neighbouring fields, this one is a 32-bit int; changing it to short would corrupt
    /// the call frame.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1005)]
    int Source {
      [System.Runtime.InteropServices.DispIdAttribute(1005)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1005)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      set;
    }
    
    [System.Runtime.InteropServices.DispIdAttribute(1006)]
    short Orientation {
      [System.Runtime.InteropServices.DispIdAttribute(1006)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1006)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      set;
    }
    
    /// <summary>
    /// Reserves 14 slots after Orientation so that SeriesUID maps to its real vtable entry.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute]
    void _VtblGap1_14();
    
    [System.Runtime.InteropServices.DispIdAttribute(1014)]
    string SeriesUID {
      [System.Runtime.InteropServices.DispIdAttribute(1014)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1014)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      set;
    }
  }
}
