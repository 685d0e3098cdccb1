// Stand-in for the factory and query coclasses of the imaging store's COM servers: CDR Data
// (CDRDATALib: CDRDataFactory / CDRDataFactoryClass, CLSID 169591B7-5A92-11D5-81EA-00B0D0403E92,
// and its data query, ProgID CDRData.CDRDataQuery) and DALVILIO3 (GartaNo: DalviLioFactory, CLSID
// 606FEEDD-3A21-4EAE-8BFF-6D2A42610EA4). They hand out new objects of the in-memory store of
// Store.cs; an unassigned image or view set comes with a new patient, study and series that are not
// saved. The query filters the store by the UIDs, the modality and the level given (DoQuery gives
// the count, GetData(1..n) the records).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CDRDATALib
{
    public class CDRDataFactory : ICDRDataFactory
    {
        public ICDRDataQuery CreateDataQuery()
        {
            return new CDRDataQuery();
        }

        public ICDRImage CreateUnassignedImage()
        {
            return new CDRImage(CDRSeries.Unassigned(""));
        }

        public ICDRViewSet CreateUnassignedViewSet()
        {
            return new CDRViewSet(CDRSeries.Unassigned("SR"));
        }
    }

    [Guid("169591B7-5A92-11D5-81EA-00B0D0403E92")]
    public class CDRDataFactoryClass : CDRDataFactory
    {
    }

    [ProgId("CDRData.CDRDataQuery")]
    public class CDRDataQuery : ICDRDataQuery, GartaNo.IDalviLioQuery
    {
        private List<CDREntity> _results = new List<CDREntity>();

        public string Study_UID { get; set; } = "";

        public string Series_UID { get; set; } = "";

        public string Series_Modality { get; set; } = "";

        public string Image_UID { get; set; } = "";

        public void Clear()
        {
            Study_UID = "";
            Series_UID = "";
            Series_Modality = "";
            Image_UID = "";
            _results = new List<CDREntity>();
        }

        // SearchLevel is a SEARCH_LEVEL: 0 patients, 1 studies, 2 series, 3 images and view sets.
        public int DoQuery(object SearchLevel)
        {
            _results = Store.Query(Convert.ToInt32(SearchLevel), Study_UID, Series_UID, Series_Modality, Image_UID);
            return _results.Count;
        }

        // The result nIndex, counted from 1; null past the results.
        public object GetData(int nIndex)
        {
            return nIndex >= 1 && nIndex <= _results.Count ? _results[nIndex - 1] : null;
        }

        public IEnumerator GetEnumerator()
        {
            return _results.GetEnumerator();
        }
    }
}

namespace GartaNo
{
    using CDRDATALib;

    [Guid("606FEEDD-3A21-4EAE-8BFF-6D2A42610EA4")]
    public class DalviLioFactory : IDalviLioFactory
    {
        public IOnepixPatient CreatePatient()
        {
            return new CDRPatient();
        }

        public IDalviLioQuery CreateDataQuery()
        {
            return new CDRDataQuery();
        }

        public IOnepixViewSet CreateUnassignedViewSet()
        {
            return new CDRViewSet(CDRSeries.Unassigned("SR"));
        }

        // A view set of the study, in a new "SR" series of it; both are saved by the view set's Save.
        public IOnepixViewSet CreateViewSet(ref ICDRStudy ppStudy)
        {
            var series = (CDRSeries)ppStudy.CreateSeries();
            series.Modality = "SR";
            return new CDRViewSet(series);
        }
    }
}
