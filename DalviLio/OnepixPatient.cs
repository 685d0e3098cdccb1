/*
 * Wraps a COM patient record and caches two values derived from it: a display name of the form
 * "LastName, FirstName", and a UniqueID made from the hash of that name joined with the ID. Both
 * are built in the constructor and rebuilt whenever FirstName, LastName or ID is set through this
 * wrapper. Changes made directly on the COM object are not reflected until one of those setters
 * runs.
 */
using System;
using System.Threading.Tasks;

namespace DalviLio
{
	internal class OnepixPatient : ICalmelinPatient
	{
		internal CDRDATALib.ICDRPatient _cdrPatient = null;
		private ICalmelinStudy _studyItem = null;
		private string _name = null;
		private string _uniqueID = string.Empty;

		private void RecalcUniqueID()
		{
			// Example: name "Doe, Jane" with ID "42" hashes the string "Doe, Jane42" and stores
			// the hash as decimal text. Changing either part changes the result.
			_uniqueID = (Name + ID).GetHashCode().ToString();
		}

		public string UniqueID 
		{
			get
			{
				return _uniqueID;
			}
		}

		public string ID 
		{ 
			get
			{
				return _cdrPatient.IDNumber;
			}
			set
			{
				_cdrPatient.IDNumber = value;
				RecalcUniqueID();
			}
		}

		public string FirstName 
		{ 
			get
			{
				return _cdrPatient.FirstName;
			}
			set
			{
				_cdrPatient.FirstName = value;
				// The name is rebuilt before RecalcUniqueID runs, because that method reads the
				// cached name.
				_name = _cdrPatient.LastName + ", " + _cdrPatient.FirstName;
				RecalcUniqueID();
			}
		}

		public string LastName 
		{
			get
			{
				return _cdrPatient.LastName;
			}
			set
			{
				_cdrPatient.LastName = value;
				_name = _cdrPatient.LastName + ", " + _cdrPatient.FirstName;
				RecalcUniqueID();
			}
		}

		public string Name 
		{
			get
			{
				return _name;
			}
			set
			{
				;// ignore -> name == lastname, firstname
			}
		}

		public string OtherID 
		{ 
			get
			{
				return _cdrPatient.OtherID;
			}
			set
			{
				_cdrPatient.OtherID = value;
			}
		}

		public ICalmelinStudy CreateStudy()
		{
			// Only the most recently created study is kept in _studyItem.
			_studyItem = ((IDalviLioFactoryInternal)DalviLioFactory.Instance).CreateCalmelinStudy(this);
			return _studyItem;
		}

		public async Task UpdateAsync()
		{
			await DalviLioFactory.Instance.UpdateStrategy.UpdateAsync(this);
		}

		public object GetLegacyObject()
		{
			return _cdrPatient;
		}

		internal OnepixPatient()
		{
		}

		internal OnepixPatient(CDRDATALib.ICDRPatient cdrPatient)
		{
			_cdrPatient = cdrPatient;
			_name = _cdrPatient.LastName + ", " + _cdrPatient.FirstName;
			RecalcUniqueID();
		}

		public async Task DeleteAsync(bool recurse, bool purge)
		{
			await DalviLioFactory.Instance.UpdateStrategy.DeleteAsync(this, recurse, purge);
		}
	}
}
