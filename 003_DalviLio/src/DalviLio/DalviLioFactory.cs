using System;
using System.Collections.Concurrent;
using DalviLio.UpdateStrategy;

namespace DalviLio
{
	using Exceptions;
	using Query;

	public sealed class DalviLioFactory : IDalviLioFactory, IDalviLioFactoryInternal
	{
		private bool _cacheImageObjects = false;

		#region Strategy
		IUpdateStrategy _updateStrategy;
		#endregion

		/// <summary>
		/// Lazy&lt;T&gt; in its default mode builds the singleton once, even when several threads
		/// ask for it.
		/// </summary>
		private static readonly Lazy<DalviLioFactory> lazy =
            new Lazy<DalviLioFactory>
            (() => new DalviLioFactory());

		public static DalviLioFactory Instance { get { return lazy.Value; } }

		internal DalviLioFactory() { }

		internal static LRUCache<string, IDalviLioObject> _instanceMap = new LRUCache<string, IDalviLioObject>();

		public bool CacheImageObjects
        {
			get
            {
				return _cacheImageObjects;
			} set
            {
				_cacheImageObjects = value;
			}
		}

		public IUpdateStrategy UpdateStrategy
		{
			get
			{
				// The legacy strategy is created on first read. Setting null brings it back on the
				// next read.
				if (_updateStrategy == null)
				{
					_updateStrategy = UpdateStrategyFactory.Instance.GetUpdateStrategy(UPDATE_STRATEGIES.LEGACY);
				}
				return _updateStrategy;
			}

			set
			{
				_updateStrategy = value;
			}
		}

		internal void UpdateReference(string key, IDalviLioObject dataObj)
		{
			_instanceMap.Set(key, dataObj);
		}

		void IDalviLioFactoryInternal.UpdateReference(string key, IDalviLioObject dataObj)
		{
			_instanceMap.Set(key, dataObj);
		}

		public void ClearAllReferences()
		{
			// This swaps in a fresh cache instead of emptying the old one. The field is static, so
			// every factory instance, including ones from the internal constructor, loses its
			// cached wrappers.
			_instanceMap = new LRUCache<string, IDalviLioObject>();
		}

		public IDalviLioObject GetReference(string key)
		{
			IDalviLioObject obj = null;
			_instanceMap.TryGet(key, out obj);
			return obj;
		}

		public IOnepixQuery CreateOnepixQuery(Dicom.DicomDataset ds)
		{
			return OnepixQueryFactory.Instance.CreateQuery(ds);
		}

		public IOnepixPatient CreateOnepixPatient()
		{
			var newCdrPatient = (CDRDATALib.ICDRPatient)((GartaNo.DalviLioFactory)new GartaNo.DalviLioFactory()).CreatePatient();
				return new OnepixPatient(newCdrPatient);
		}
		public IOnepixPatient WrapCDRPatient(CDRDATALib.ICDRPatient cdrPatient, bool replaceCachedObject = false)
		{
			// A cached wrapper is returned as-is unless replaceCachedObject is true. The "as" cast
			// yields null when the UID is cached under a wrapper of another type.
			IDalviLioObject obj = GetReference(cdrPatient.UID);
			if (obj != null && !replaceCachedObject)
			{
				return obj as IOnepixPatient;
			}
			IOnepixPatient onepixPatient = new OnepixPatient(cdrPatient);
			// An empty UID is never cached, so each call with it returns a new wrapper rather than
			// a shared one.
			if (!"".Equals(cdrPatient.UID))
			{
				UpdateReference(cdrPatient.UID, onepixPatient);
			}
			return onepixPatient;
		}

		IOnepixStudy IDalviLioFactoryInternal.CreateOnepixStudy(IOnepixPatient patient)
		{
			var cdrStudy = ((OnepixPatient)patient)._cdrPatient.CreateStudy();
			// The date is local time from DateTime.Now. New studies are not cached until they are
			// wrapped by UID.
			cdrStudy.Date = DateTime.Now;
			return new OnepixStudy(cdrStudy) { Patient = patient };
		}

		public IOnepixStudy WrapCDRStudy(CDRDATALib.ICDRStudy cdrStudy, bool replaceCachedObject = false)
		{
			IDalviLioObject obj = GetReference(cdrStudy.UID);
			if (obj != null && !replaceCachedObject)
			{
				return obj as IOnepixStudy;
			}
			IOnepixStudy onepixStudy = new OnepixStudy(cdrStudy);
			if (!"".Equals(cdrStudy.UID))
			{
				UpdateReference(cdrStudy.UID, onepixStudy);
			}
			return onepixStudy;

		}
		IOnepixSeries IDalviLioFactoryInternal.CreateOnepixSeries(IOnepixStudy study)
		{
			var cdrSeries = ((OnepixStudy)study)._cdrStudy.CreateSeries();
			cdrSeries.Date = DateTime.Now;
			return new OnepixSeries(cdrSeries) { Study = study };
		}

		public IOnepixSeries WrapCDRSeries(CDRDATALib.ICDRSeries cdrSeries, bool replaceCachedObject = false)
		{
			IDalviLioObject obj = GetReference(cdrSeries.UID);
			if (obj != null && !replaceCachedObject)
			{
				return obj as IOnepixSeries;
			}
			IOnepixSeries onepixSeries = new OnepixSeries(cdrSeries);
			if (!"".Equals(cdrSeries.UID))
			{
				UpdateReference(cdrSeries.UID, onepixSeries);
			}
			return onepixSeries;

		}

		IOnepixImage IDalviLioFactoryInternal.CreateOnepixImage(IOnepixSeries series)
		{
			// Image wrappers are always new and never cached, even in WrapCDRImage.
			return new OnepixImage(((OnepixSeries)series)._cdrSeries.CreateImage());
		}
		public IOnepixImage WrapCDRImage(CDRDATALib.ICDRImage cdrImage, bool replaceCachedObject = false)
		{
			return new OnepixImage(cdrImage);
		}

		public IOnepixViewSet CreateOnepixViewSet()
        {
			// A view set made here belongs to no study. Only its series gets a creation date.
			var vs = ((GartaNo.DalviLioFactory)new GartaNo.DalviLioFactory()).CreateUnassignedViewSet();

			IOnepixViewSet retVal = new OnepixViewSet(vs);
			vs.GetSeries().Date = DateTime.Now;
			return retVal;
        }

		public IOnepixViewSet WrapCDRViewSet(CDRDATALib.ICDRViewSet cdrViewSet, bool replaceCachedObject = false)
		{
			IDalviLioObject obj = GetReference(cdrViewSet.UID);
			if (obj != null && !replaceCachedObject)
			{
				return (obj as IOnepixViewSet);
            }
			// This wraps as CDRViewSet, while WrapOnepixViewSet wraps as OnepixViewSet. Both share
			// the one cache keyed by UID.
			IOnepixViewSet retVal = new CDRViewSet(cdrViewSet);
			// Unlike the patient, study and series wrappers, an empty view set UID throws instead
			// of returning an uncached wrapper.
			if (!"".Equals(cdrViewSet.UID))
			{
                UpdateReference(cdrViewSet.UID, retVal);
            }
            else
            {
                throw new DalviLioFactoryException("cdrVS.UID == \"\"");
            }
            return retVal;
		}
        IOnepixViewSet IDalviLioFactoryInternal.CreateOnepixViewSet(IOnepixStudy study)
        {            
            IOnepixViewSet retVal;
            var factory = (GartaNo.DalviLioFactory)new GartaNo.DalviLioFactory();
            var cdrStudy = (GartaNo.ICDRStudy)((OnepixStudy)study)._cdrStudy;
            // The study is passed by ref as the GartaNo interface, so it is cast from the
            // CDRDATALib study first.
            var vs = factory.CreateViewSet(ref cdrStudy);

			// The view set and its series both get the local creation time; they are set
			// separately, so the two values can differ slightly.
			vs.GetSeries().Date = DateTime.Now;
			vs.Date = DateTime.Now;
			retVal = new OnepixViewSet(vs);
            // The series wrapper is built directly and linked back to the study; it is not put in
            // the cache.
            retVal.Series = new OnepixSeries((CDRDATALib.ICDRSeries)vs.GetSeries());
			((OnepixSeries)retVal.Series).Study = study;
            return retVal;
        }
        public IOnepixViewSet WrapOnepixViewSet(GartaNo.IOnepixViewSet onepixViewSet, bool replaceCachedObject = false)
        {
            IDalviLioObject obj = GetReference(onepixViewSet.UID);
            if (obj != null && !replaceCachedObject)
            {
                return obj as IOnepixViewSet;
			}
			IOnepixViewSet retVal = new OnepixViewSet(onepixViewSet);
			if (!"".Equals(onepixViewSet.UID))
			{
                UpdateReference(onepixViewSet.UID, retVal);
            }
            else
            {
                throw new DalviLioFactoryException("onepixViewSet.UID == \"\"");
            }
			return retVal;
		}

		public IOnepixViewSetItem CreateOnepixViewSetItem()
		{
			return new OnepixViewSetItem((GartaNo.OnepixViewSetItem)new GartaNo.OnepixViewSetItem());
		}

		public IOnepixViewSetItem WrapOnepixViewSetItem(GartaNo.IOnepixViewSetItem onepixViewSetItem, bool replaceCachedObject = false)
		{
            return new OnepixViewSetItem(onepixViewSetItem);
        }

		public IOnepixViewSetItem WrapCDRViewSetItem(CDRDATALib.ICDRViewSetItem onepixViewSetItem, bool replaceCachedObject = false)
        {
            return new CDRViewSetItem(onepixViewSetItem);
        }

        public IOnepixChangeList CreateOnepixChangeList(Object cdrChangeList)
		{
			// The dynamic cast picks the OnepixChangeList constructor from the runtime type of the
			// argument. If no constructor fits, the call fails at run time, not at compile time.
			return new OnepixChangeList((dynamic)cdrChangeList);
		}

		public IOnepixChangeItem CreateOnepixChangeItem()
        {
            return new OnepixChangeItem((CDRDATALib.CDRChangeItem)new CDRDATALib.CDRChangeItem());
        }
		
		public IOnepixChangeItem CreateOnepixChangeItem(CDRDATALib.ICDRChangeItem cdrChangeItem)
		{
			return new OnepixChangeItem(cdrChangeItem);
		}

        public IOnepixNoteList CreateOnepixNoteList(CDRDATALib.ICDRNoteList cdrNoteList)
        {
            return new OnepixNoteList(cdrNoteList);
        }

        public IOnepixNoteItem CreateOnepixNoteItem(CDRDATALib.ICDRNoteItem cdrNoteItem)
        {
            return new OnepixNoteItem(cdrNoteItem);
        }

        /// <summary>
        /// By default a study is locked, and the lock applies after one day.
        /// </summary>
        public StudySettings StudySettings { get; set; } = new StudySettings
        {
            UseLock = true,
            LockAfterNumberOfDays = 1,
        };
    }
}
