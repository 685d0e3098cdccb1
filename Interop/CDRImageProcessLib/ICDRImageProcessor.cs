namespace CDRImageProcessLib
{
	/// <summary>
	/// Empty base of ICDRImageProcessorGeneric; no copy of the type library in the tree declares it
	/// and its IID is unknown, so it is a plain interface.
	/// </summary>
	public interface ICDRImageProcessor
	{
	}
}
