using CDRDATALib;

namespace GartaNo;

/// <summary>
/// The patient that IDalviLioFactory.CreatePatient returns; callers only cast it to
/// CDRDATALib.ICDRPatient. No copy of the type library in the tree declares it and its IID is
/// unknown, so it is a plain interface over ICDRPatient.
/// </summary>
public interface IOnepixPatient : ICDRPatient
{
}
