namespace CDRXrayLib
{
    /// <summary>
    /// Control interface that some acquisition modules offer beside ICDRAcquire; the host casts the
    /// module to it. No copy of the type library in the tree declares it and its IID is unknown, so
    /// it is a plain interface with the members callers use.
    /// </summary>
    public interface IAcquireCtrl
    {
        /// <summary>
        /// Whether the module watches USB for the sensor being plugged in.
        /// </summary>
        bool USBAutoDetect { get; set; }
    }

    /// <summary>
    /// The coclass name of the acquisition control, under which the host casts a module.
    /// </summary>
    public interface AcquireCtrl : IAcquireCtrl
    {
    }

    /// <summary>
    /// Calibration properties of a sensor module. IID unknown, so a plain interface with the
    /// members callers use.
    /// </summary>
    public interface ICalibProps
    {
        /// <summary>
        /// The sensor's serial number as text; the host parses it as an int.
        /// </summary>
        string SensorID { get; }

        /// <summary>
        /// Whether a calibration file exists for the sensor; Qualifier carries the file qualifier
        /// back.
        /// </summary>
        bool IsCalibrationFileAvailable(int SensorID, ref string Qualifier);
    }
}
