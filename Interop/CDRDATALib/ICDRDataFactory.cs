namespace CDRDATALib
{
    /// <summary>
    /// Default interface of the CDRDataFactory coclass (CLSID 169591B7-5A92-11D5-81EA-00B0D0403E92):
    /// creates objects not yet stored. Its IID is unknown, so it is a plain interface with the
    /// members callers use.
    /// </summary>
    public interface ICDRDataFactory
    {
        ICDRImage CreateUnassignedImage();

        ICDRDataQuery CreateDataQuery();

        ICDRViewSet CreateUnassignedViewSet();
    }
}
