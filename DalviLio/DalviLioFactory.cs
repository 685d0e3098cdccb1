/*
 * Wraps CDRDATALib and GartaNo patient, study, series, image, view set, change and note objects in
 * the Calmelin/Onepix interface types, and creates new underlying objects on request. The Wrap
 * methods for patients, studies, series and view sets look in a static LRU cache keyed by the
 * wrapped object's UID, and store each new wrapper there, so repeated wraps of one UID return the
 * same wrapper unless replaceCachedObject is true. The internal Create methods cast the parent
 * wrapper to its concrete class to reach the underlying object, so other implementations of the
 * interfaces fail that cast. A lazily built shared instance also carries the update strategy and
 * study settings.
 */
using System;
using System.Collections.Concurrent;
using DalviLio.UpdateStrategy;

namespace DalviLio
{
	using Exceptions;
	using Query;

	public sealed class DalviLioFactory : IDalviLioFactory, IDalviLioFactoryInternal
	{
		/// <summary>
		/// Backs CacheImageObjects and starts false.
		/// </summary>
		private bool _cacheImageObjects = false;

		#region Strategy
		/// <summary>
		/// Stays null until UpdateStrategy is first read.
		/// </summary>
		IUpdateStrategy _updateStrategy;
		#endregion

		/// <summary>
		/// Lazy&lt;T&gt; in its default thread-safe mode runs the constructor once, even when
		/// several threads read Instance at the same time.
		/// </summary>
		private static readonly Lazy<DalviLioFactory> lazy =
            new Lazy<DalviLioFactory>
            (() => new DalviLioFactory());

		public static DalviLioFactory Instance { get { return lazy.Value; } }

		/// <summary>
		/// Code in this assembly can still build extra instances; they share the static cache but
		/// each has its own strategy, settings and flag.
		/// </summary>
		internal DalviLioFactory() { }

		/// <summary>
		/// Static, so every factory instance shares it; patients, studies, series and view sets all
		/// use one key space of UIDs.
		/// </summary>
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
				// Setting the property to null makes the next read pick the legacy strategy again.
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

		/// <summary>
		/// Same body as the internal overload, reachable by callers holding the
		/// IDalviLioFactoryInternal interface; Set overwrites any entry under the key.
		/// </summary>
		void IDalviLioFactoryInternal.UpdateReference(string key, IDalviLioObject dataObj)
		{
			_instanceMap.Set(key, dataObj);
		}

		public void ClearAllReferences()
		{
			// Swaps in a new cache instead of emptying the old one; wrappers already handed out
			// stay usable, but later wraps build new ones.
			_instanceMap = new LRUCache<string, IDalviLioObject>();
		}

		public IDalviLioObject GetReference(string key)
		{
			IDalviLioObject obj = null;
			_instanceMap.TryGet(key, out obj);
			// obj stays null when the key is not cached.
			return obj;
		}

		public ICalmelinQuery CreateOnepixQuery(Dicom.DicomDataset ds)
		{
			return CalmelinQueryFactory.Instance.CreateQuery(ds);
		}

		public ICalmelinPatient CreateCalmelinPatient()
		{
			// Uses a fresh GartaNo factory each call, and the new patient wrapper is not cached.
			var newCdrPatient = (CDRDATALib.ICDRPatient)new GartaNo.DalviLioFactory().CreatePatient();
				return new OnepixPatient(newCdrPatient);
		}
		public ICalmelinPatient WrapCDRPatient(CDRDATALib.ICDRPatient cdrPatient, bool replaceCachedObject = false)
		{
			// Example: the first wrap of UID "1.2.3" builds and caches a wrapper, and a second
			// wrap returns that same object; with replaceCachedObject true a new wrapper replaces
			// it. If a different type is cached under the UID, the as-cast returns null.
			IDalviLioObject obj = GetReference(cdrPatient.UID);
			if (obj != null && !replaceCachedObject)
			{
				return obj as ICalmelinPatient;
			}
			ICalmelinPatient onepixPatient = new OnepixPatient(cdrPatient);
			// With an empty UID the wrapper is returned uncached, so every such call yields a new
			// object.
			if (!"".Equals(cdrPatient.UID))
			{
				UpdateReference(cdrPatient.UID, onepixPatient);
			}
			return onepixPatient;
		}

		ICalmelinStudy IDalviLioFactoryInternal.CreateCalmelinStudy(ICalmelinPatient patient)
		{
			// The new study is dated now, linked to its patient, and not cached.
			var cdrStudy = ((OnepixPatient)patient)._cdrPatient.CreateStudy();
			cdrStudy.Date = DateTime.Now;
			return new CalmelinStudy(cdrStudy) { Patient = patient };
		}

		public ICalmelinStudy WrapCDRStudy(CDRDATALib.ICDRStudy cdrStudy, bool replaceCachedObject = false)
		{
			IDalviLioObject obj = GetReference(cdrStudy.UID);
			if (obj != null && !replaceCachedObject)
			{
				return obj as ICalmelinStudy;
			}
			ICalmelinStudy onepixStudy = new CalmelinStudy(cdrStudy);
			if (!"".Equals(cdrStudy.UID))
			{
				UpdateReference(cdrStudy.UID, onepixStudy);
			}
			return onepixStudy;

		}
		ICalmelinSeries IDalviLioFactoryInternal.CreateCalmelinSeries(ICalmelinStudy study)
		{
			// The new series is dated now, linked to its study, and not cached.
			var cdrSeries = ((CalmelinStudy)study)._cdrStudy.CreateSeries();
			cdrSeries.Date = DateTime.Now;
			return new CalmelinSeries(cdrSeries) { Study = study };
		}

		public ICalmelinSeries WrapCDRSeries(CDRDATALib.ICDRSeries cdrSeries, bool replaceCachedObject = false)
		{
			IDalviLioObject obj = GetReference(cdrSeries.UID);
			if (obj != null && !replaceCachedObject)
			{
				return obj as ICalmelinSeries;
			}
			ICalmelinSeries onepixSeries = new CalmelinSeries(cdrSeries);
			if (!"".Equals(cdrSeries.UID))
			{
				UpdateReference(cdrSeries.UID, onepixSeries);
			}
			return onepixSeries;

		}

		ICalmelinImage IDalviLioFactoryInternal.CreateCalmelinImage(ICalmelinSeries series)
		{
			return new OnepixImage(((CalmelinSeries)series)._cdrSeries.CreateImage());
		}
		/// <summary>
		/// Skips the cache and ignores replaceCachedObject, returning a new wrapper on each call.
		/// </summary>
		public ICalmelinImage WrapCDRImage(CDRDATALib.ICDRImage cdrImage, bool replaceCachedObject = false)
		{
			return new OnepixImage(cdrImage);
		}

		public ICalmelinViewSet CreateCalmelinViewSet()
        {
			var vs = new GartaNo.DalviLioFactory().CreateUnassignedViewSet();

			ICalmelinViewSet retVal = new CalmelinViewSet(vs);
			// The date goes on the series that belongs to the new view set.
			vs.GetSeries().Date = DateTime.Now;
			return retVal;
        }

		public ICalmelinViewSet WrapCDRViewSet(CDRDATALib.ICDRViewSet cdrViewSet, bool replaceCachedObject = false)
		{
			IDalviLioObject obj = GetReference(cdrViewSet.UID);
			if (obj != null && !replaceCachedObject)
			{
				return (obj as ICalmelinViewSet);
            }
			// This wraps as CDRViewSet, while WrapCalmelinViewSet wraps as CalmelinViewSet. Both share
			// the one cache keyed by UID.
			ICalmelinViewSet retVal = new CDRViewSet(cdrViewSet);
			// Unlike patients, studies and series, an empty view set UID throws instead of
			// returning an uncached wrapper.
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
        ICalmelinViewSet IDalviLioFactoryInternal.CreateCalmelinViewSet(ICalmelinStudy study)
        {            
            ICalmelinViewSet retVal;
            var factory = new GartaNo.DalviLioFactory();
            var cdrStudy = ((CalmelinStudy)study)._cdrStudy;
            // The study is passed by ref, so it is held in a local first.
            var vs = factory.CreateViewSet(ref cdrStudy);

			// The view set and its series both get the current time.
			vs.GetSeries().Date = DateTime.Now;
			vs.Date = DateTime.Now;
			retVal = new CalmelinViewSet(vs);
            // The series wrapper is built fresh, not from the cache, and is linked back to the
            // given study.
            retVal.Series = new CalmelinSeries(vs.GetSeries());
			((CalmelinSeries)retVal.Series).Study = study;
            return retVal;
        }
        public ICalmelinViewSet WrapCalmelinViewSet(GartaNo.ICalmelinViewSet onepixViewSet, bool replaceCachedObject = false)
        {
            IDalviLioObject obj = GetReference(onepixViewSet.UID);
            if (obj != null && !replaceCachedObject)
            {
                return obj as ICalmelinViewSet;
			}
			ICalmelinViewSet retVal = new CalmelinViewSet(onepixViewSet);
			// An empty UID throws here as well, after the cache lookup has missed.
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

		public ICalmelinViewSetItem CreateCalmelinViewSetItem()
		{
			return new OnepixViewSetItem(new GartaNo.OnepixViewSetItem());
		}

		/// <summary>
		/// Both view set item wrap methods build a new wrapper each call and do not use the cache.
		/// </summary>
		public ICalmelinViewSetItem WrapCalmelinViewSetItem(GartaNo.ICalmelinViewSetItem onepixViewSetItem, bool replaceCachedObject = false)
		{
            return new OnepixViewSetItem(onepixViewSetItem);
        }

		public ICalmelinViewSetItem WrapCDRViewSetItem(CDRDATALib.ICDRViewSetItem cdrViewSetItem, bool replaceCachedObject = false)
        {
            return new CDRViewSetItem(cdrViewSetItem);
        }

        public ICalmelinChangeList CreateOnepixChangeList(Object cdrChangeList)
		{
			// The dynamic cast picks the CalmelinChangeList constructor from the runtime type of the
			// argument. If no constructor fits, the call fails at run time, not at compile time.
			return new CalmelinChangeList((dynamic)cdrChangeList);
		}

		public ICalmelinChangeItem CreateCalmelinChangeItem()
        {
            // Builds a fresh CDRChangeItem to wrap.
            return new CalmelinChangeItem(new CDRDATALib.CDRChangeItem());
        }
		
		public ICalmelinChangeItem CreateCalmelinChangeItem(CDRDATALib.ICDRChangeItem cdrChangeItem)
		{
			return new CalmelinChangeItem(cdrChangeItem);
		}

        public ICalmelinNoteList CreateOnepixNoteList(CDRDATALib.ICDRNoteList cdrNoteList)
        {
            return new OnepixNoteList(cdrNoteList);
        }

        public ICalmelinNoteItem CreateOnepixNoteItem(CDRDATALib.ICDRNoteItem cdrNoteItem)
        {
            return new OnepixNoteItem(cdrNoteItem);
        }

        /// <summary>
        /// Each factory instance starts with locking on and a lock after one day.
        /// </summary>
        public StudySettings StudySettings { get; set; } = new StudySettings
        {
            UseLock = true,
            LockAfterNumberOfDays = 1,
        };
    }
}
