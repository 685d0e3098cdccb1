/*
 * Declares P/Invoke bindings for the native library ncihl-sdk.dll: enums for arguments and
 * results, length constants, and two byte-packed structures whose layout has to match the native
 * one exactly. nci_configuration is passed by reference to NCI_OpenS, NCI_SetS and NCI_GetS, and
 * events are read into nci_event_data by NCI_GetEventS. Every function uses cdecl and returns an
 * int that can be compared with the eNciCallStatus values.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteVio
{
    public static class IAM_API
    {
        /* Enumerations */
        public enum eNciBrand : int
        {
            /// <summary>
            /// Every enum here except eNciCallStatus has a zero member and ends in an _eoe member
            /// one past its highest other value, so a zero-initialised field reads as undefined,
            /// none, activated, normal or default.
            /// </summary>
            nci_brand_undefined = 0,
            nci_brand_instrumentariumdental = 1,
            nci_brand_soredex = 2,
            nci_brand_kavo = 3,
            nci_brand_eoe = 4,
        };

        public enum eNciCallStatus : int
        {
            /// <summary>
            /// Zero is the only success value and every named failure is negative; the externs
            /// return plain int, so compare against (int)eNciCallStatus.nci_ok.
            /// </summary>
            nci_ok = 0,
            nci_bad_parameter = -1,
            nci_bad_call = -2,
            nci_bad_internal = -3,
            nci_bad_access = -4,
            nci_timeout = -5,
        };

        public enum eNciChoice : int
        {
            /// <summary>
            /// False is -1, not 0: a field left at its default reads as nci_choice_undefined, so
            /// disable_3d or disable_multilayer_pan has to be set explicitly to mean false.
            /// </summary>
            nci_choice_false = -1,
            nci_choice_undefined = 0,
            nci_choice_true = 1,
            nci_choice_eoe = 2,
        };

        public enum eNciClientActivityArg : int
        {
            nci_client_activated = 0,
            nci_client_deactivated = 1,
            nci_client_activity_eoe = 2,
        };

        public enum eNciCloseArg : int
        {
            nci_close_normal = 0,
            nci_close_force = 1,
            nci_close_eoe = 2,
        };

        public enum eNciDeviceState : int
        {
            nci_device_none = 0,
            nci_device_blocked = 1,
            nci_device_connected = 2,
            nci_device_capturing = 3,
            nci_device_eoe = 4,
        };

        public enum eNciEvent : int
        {
            nci_event_none = 0,
            nci_event_gui_state = 1,
            nci_event_device_state = 2,
            nci_event_image_state = 3,
            nci_event_closed = 4,
            nci_event_shutdown = 5,
            nci_event_eoe = 6,
        };

        public enum eNciFormat : int
        {
            nci_format_undefined = 0,
            nci_format_tiff = 1,
            nci_format_dicom = 2,
            nci_format_eoe = 3,
        };

        public enum eNciGuiState : int
        {
            nci_gui_none = 0,
            nci_gui_hidden = 1,
            nci_gui_visible_disabled = 2,
            nci_gui_visible = 3,
            nci_gui_eoe = 4,
        };

        public enum eNciHideArg : int
        {
            nci_hide_default = 0,
            nci_hide_eoe = 1,
        };

        public enum eNciImageState : int
        {
            nci_image_none = 0,
            nci_image_panoramic = 1,
            nci_image_cephalometric = 2,
            nci_image_intraoral = 3,
            nci_image_volume = 4,
            nci_image_scout = 5,
            nci_image_other_2d = 6,
            nci_image_other_3d = 7,
            nci_image_eoe = 8,
        };

        public enum eNciMode : int
        {
            nci_mode_undefined = 0,
            nci_mode_normal = 1,
            nci_mode_template = 2,
            nci_mode_eoe = 3,
        };

        public enum eNciShowArg : int
        {
            nci_show_default = 0,
            nci_show_disabled = 1,
            nci_show_settings = 2,
            nci_show_eoe = 3,
        };

        /* Constants */
        public const int NCI_API_VERSION = 0x00000002;
        /// <summary>
        /// These lengths are SizeConst values for inline char arrays, counted in bytes under the
        /// Ansi charset and including the terminating null, so a 64-byte patient_id field holds at
        /// most 63 characters.
        /// </summary>
        public const int NCI_PATIENT_ID_MAX_LENGTH = 64;
        public const int NCI_PATIENT_NAME_MAX_LENGTH = 256;
        public const int NCI_APPLICATION_ID_MAX_LENGTH = 32;
        public const int NCI_WORKSTATION_ID_MAX_LENGTH = 32;
        public const int NCI_USER_ID_MAX_LENGTH = 32;
        public const int NCI_VOLUME_PATH_MAX_LENGTH = 512;
        public const int NCI_IMAGE_PATH_MAX_LENGTH = 512;
        public const int NCI_IMAGE_ID_MAX_LENGTH = 32;
        /// <summary>
        /// Each guard field occupies 32 bytes after a string field; removing or resizing one shifts
        /// every later offset.
        /// </summary>
        public const int NCI_GUARD_ZONE_LENGTH = 32;
        public const int NCI_BINARY_PATH_MAX_LENGTH = 512;

        /* Structures */
        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct nci_configuration
        {
            /// <summary>
            /// With Pack = 1 and sequential layout the offsets are plain sums: api_version 0,
            /// reserved1 4, struct_size 8, reserved2 12, mode 32, the next five enum fields 36 to
            /// 52, parent_hwnd 56, language_iso639_1 64 and image_path 70. Marshal.SizeOf gives 64
            /// fixed bytes plus 2214 string bytes, 2278 in all.
            /// </summary>
            public Int32 api_version;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public Int32[] reserved1;
            public Int32 struct_size;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public Int32[] reserved2;
            public eNciMode mode;
            public eNciBrand brand;
            public eNciFormat image_format;
            public eNciFormat volume_format;
            public eNciChoice disable_3d;
            public eNciChoice disable_multilayer_pan;
            /// <summary>
            /// This field is 8 bytes regardless of process bitness, so a window handle is widened
            /// into it; ICDRAcquire.ParentWindow, by contrast, is a 32-bit int.
            /// </summary>
            public UInt64 parent_hwnd;
            /// <summary>
            /// Three bytes hold a two-letter code plus its terminating null: "en" takes 2 + 1 = 3,
            /// and a longer code would be cut.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)] public string language_iso639_1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)] public string language_region_iso3166_1_a2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_IMAGE_PATH_MAX_LENGTH)] public string image_path;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_GUARD_ZONE_LENGTH)] public string guard1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_VOLUME_PATH_MAX_LENGTH)] public string volume_path;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_GUARD_ZONE_LENGTH)] public string guard2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_APPLICATION_ID_MAX_LENGTH)] public string application_id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_GUARD_ZONE_LENGTH)] public string guard3;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_WORKSTATION_ID_MAX_LENGTH)] public string workstation_id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_GUARD_ZONE_LENGTH)] public string guard4;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_USER_ID_MAX_LENGTH)] public string user_id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_GUARD_ZONE_LENGTH)] public string guard5;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_PATIENT_ID_MAX_LENGTH)] public string patient_id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_GUARD_ZONE_LENGTH)] public string guard6;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_PATIENT_NAME_MAX_LENGTH)] public string patient_name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_GUARD_ZONE_LENGTH)] public string guard7;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_BINARY_PATH_MAX_LENGTH)] public string binary_path;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_GUARD_ZONE_LENGTH)] public string guard8;
        };

        /// <summary>
        /// No CharSet is given, and C# struct layout defaults to Ansi, so strings take 1 byte per
        /// char here too. The offsets are trigger_event 0, image_filename 16, image_id 528,
        /// image_index 560, image_count 564 and patient_id 568, for 632 bytes in all.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct nci_event_data
        {
            public eNciEvent trigger_event;
            public eNciGuiState gui_state;
            public eNciDeviceState device_state;
            public eNciImageState image_state;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_IMAGE_PATH_MAX_LENGTH)] public string image_filename;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_IMAGE_ID_MAX_LENGTH)] public string image_id;
            public Int32 image_index;
            public Int32 image_count;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NCI_PATIENT_ID_MAX_LENGTH)] public string patient_id;
        };

        /// <summary>
        /// Because the struct is passed by ref, it is copied to native memory, handed over as a
        /// pointer and copied back after the call, so native changes reach the caller's variable;
        /// NCI_SetS and NCI_GetS use the same form.
        /// </summary>
        [DllImport("ncihl-sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NCI_OpenS(ref nci_configuration arg);

        [DllImport("ncihl-sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NCI_GetEventS(ref nci_event_data data, int wait_time_ms);
        
        /// <summary>
        /// The explicit LPStr overrides CharSet.Auto, so image_id is always sent as a
        /// null-terminated ANSI string.
        /// </summary>
        [DllImport("ncihl-sdk.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NCI_DiscardS([MarshalAs(UnmanagedType.LPStr)] String image_id);

        [DllImport("ncihl-sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NCI_SetS(ref nci_configuration arg);

        [DllImport("ncihl-sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NCI_GetS(ref nci_configuration arg);

        /// <summary>
        /// Enum arguments are int-backed and cross as 32-bit values; for example, nci_close_force
        /// arrives as 1.
        /// </summary>
        [DllImport("ncihl-sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NCI_CloseS(IAM_API.eNciCloseArg arg);

        [DllImport("ncihl-sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NCI_ShowS(IAM_API.eNciShowArg arg);

        [DllImport("ncihl-sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NCI_HideS(IAM_API.eNciHideArg arg);

        [DllImport("ncihl-sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NCI_ClientActivityS(IAM_API.eNciClientActivityArg arg);

        /// <summary>
        /// The out IntPtr comes back raw: the marshaler does no string conversion or freeing and
        /// CharSet.Auto has no effect on it, so the caller reads any text through the pointer
        /// itself.
        /// </summary>
        [DllImport("ncihl-sdk.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NCI_GetLastErrorS(out IntPtr arg);
    }
}
