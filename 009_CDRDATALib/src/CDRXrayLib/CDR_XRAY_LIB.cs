namespace CDRXrayLib {
  using System.Runtime.InteropServices;

  /// <summary>
  /// Entry point to the sensor driver. Members are bound by vtable position, so their order must
  /// not change; read-only properties expose only a getter slot.
  /// </summary>
  [System.Runtime.InteropServices.ComImport]
  [System.Runtime.InteropServices.GuidAttribute("6F43A6F0-37FB-11D5-81CB-00B0D0403E92")]
  [System.Runtime.InteropServices.TypeIdentifierAttribute]
  public interface ICDRAcquire {
    
    [System.Runtime.InteropServices.DispIdAttribute(1001)]
    short mode {
      [System.Runtime.InteropServices.DispIdAttribute(1001)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
    }
    
    [System.Runtime.InteropServices.DispIdAttribute(1002)]
    string Modality {
      [System.Runtime.InteropServices.DispIdAttribute(1002)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
    }

    [System.Runtime.InteropServices.DispIdAttribute(1003)]
    string MenuName {
      [System.Runtime.InteropServices.DispIdAttribute(1003)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
    }
    
    [System.Runtime.InteropServices.DispIdAttribute(1004)]
    string MenuTakeName {
      [System.Runtime.InteropServices.DispIdAttribute(1004)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
    }
    
    [System.Runtime.InteropServices.DispIdAttribute(1006)]
    string ViewSetName {
      [System.Runtime.InteropServices.DispIdAttribute(1006)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
    }

    [System.Runtime.InteropServices.DispIdAttribute(1007)]
    stdole.IPictureDisp Icon {
      [System.Runtime.InteropServices.DispIdAttribute(1007)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
    }
    
    /// <summary>
    /// Window handle passed as a 32-bit int, so it carries only the low 32 bits of a handle.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1008)]
    int ParentWindow {
      [System.Runtime.InteropServices.DispIdAttribute(1008)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1008)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      set;
    }
    
    /// <summary>
    /// Setting this changes how the driver behaves on its next capture request, so set it before
    /// calling AcquireImage.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1009)]
    bool AutoAcquire {
      [System.Runtime.InteropServices.DispIdAttribute(1009)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
      [System.Runtime.InteropServices.DispIdAttribute(1009)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [param: System.Runtime.InteropServices.In()]
      set;
    }
    
    /// <summary>
    /// Indexed property exposed as a get_ method, because C# interfaces cannot declare
    /// parameterized properties. The SpecialName flag keeps it bound as a property getter.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1010)]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.CompilerServices.SpecialNameAttribute]
    stdole.IPictureDisp get_ViewTypeIcon([System.Runtime.InteropServices.In()] short type);
    
    /// <summary>
    /// Same indexed-property form as get_ViewTypeIcon, taking the same short type code.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1011)]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.CompilerServices.SpecialNameAttribute]
    string get_ShortTypeName([System.Runtime.InteropServices.In()] short type);
    
    /// <summary>
    /// Check this before the other driver calls; the remaining methods assume an installed, loaded
    /// driver.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1100)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    bool IsDriverLoaded();
    
    [System.Runtime.InteropServices.DispIdAttribute(1101)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void DisplayHardwareInfo();
    
    /// <summary>
    /// Both arguments are passed as IDispatch, so any COM object can be supplied. The driver
    /// expects the image and view-set-item objects, and a wrong type shows up only as a driver-side
    /// failure.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1102)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void AcquireImage([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object pImage, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object pViewSetItem);

    /// <summary>
    /// Poll this after AcquireImage to learn the capture state. The meaning of each returned code
    /// is defined by the driver.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1103)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    int GetImageStatus();
    
    /// <summary>
    /// bFlipped defaults to false, so callers that omit it get the unflipped layout.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1104)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    bool EditViewSet([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object pViewSet, [System.Runtime.InteropServices.In()] bool bFlipped = false);

    [System.Runtime.InteropServices.DispIdAttribute(1105)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void ShowPropertiesDialog();
  }
}

namespace stdole {
  using System.Runtime.InteropServices;

  /// <summary>
  /// Dispatch-only interface: calls go through IDispatch by DispId rather than through vtable
  /// slots.
  /// </summary>
  [System.Runtime.InteropServices.ComImport]
  [System.Runtime.InteropServices.TypeIdentifierAttribute]
  [System.Reflection.DefaultMemberAttribute("Handle")]
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  [System.Runtime.InteropServices.GuidAttribute("7BF80981-BF32-101A-8BBB-00AA00300CAB")]
  public interface IPictureDisp {
    
    /// <summary>
    /// DispId 0 makes Handle the default member, matching the DefaultMember attribute above.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(0)]
    int Handle {
      [System.Runtime.InteropServices.DispIdAttribute(0)]
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      get;
    }
  }
}
