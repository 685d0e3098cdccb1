// Stand-in for the patient, study and series objects of the imaging store's COM servers (CDR Data,
// CDRDATALib, with their CDRDATADBLib facets, and DALVILIO3, GartaNo): records of the in-memory
// store of Store.cs, and their DICOM form (the patient, study and series attributes that every
// image and view set file carries).
using System;
using System.Linq;
using CDRDATADBLib;
using Dicom;

namespace CDRDATALib
{
    public class CDRPatient : CDREntity, GartaNo.IOnepixPatient, ICDRPatientDB
    {
        internal static readonly Field<CDRPatient>[] Fields =
        {
            new Field<CDRPatient>(0x0010, 0x0010, p => p.LastName + "^" + p.FirstName, (p, v) =>
            {
                var parts = v.Split('^');
                p.LastName = parts[0];
                p.FirstName = parts.Length > 1 ? parts[1] : "";
            }),
            new Field<CDRPatient>(0x0010, 0x0020, p => p.IDNumber, (p, v) => p.IDNumber = v),
            new Field<CDRPatient>(0x0010, 0x1000, p => p.OtherID, (p, v) => p.OtherID = v),
            new Field<CDRPatient>(Field<CDRPatient>.PrivateGroup, 0x1001, p => p.UID, (p, v) => p.UID = v),
        };

        public CDRPatient() : base(null)
        {
        }

        internal override int Level => 0;

        public string FirstName { get; set; } = "";

        public string LastName { get; set; } = "";

        public string IDNumber { get; set; } = "";

        public string OtherID { get; set; } = "";

        public int PatientNumber
        {
            get { return _number; }
            set { _number = value; }
        }

        public ICDRStudy CreateStudy()
        {
            return new CDRStudy(this);
        }

        // Copies the patient's own attributes, UID included; the database number stays.
        public void CopyFrom(ICDRPatient pPatient)
        {
            var patient = (CDRPatient)pPatient;
            UID = patient.UID;
            FirstName = patient.FirstName;
            LastName = patient.LastName;
            IDNumber = patient.IDNumber;
            OtherID = patient.OtherID;
        }
    }

    public class CDRStudy : CDREntity, GartaNo.ICalmelinStudy, ICDRStudyDB
    {
        internal static readonly Field<CDRStudy>[] Fields =
        {
            new Field<CDRStudy>(0x0020, 0x000D, s => s.UID, (s, v) => s.UID = v),
            new Field<CDRStudy>(0x0008, 0x0020, s => Field<CDRStudy>.DateText(s.Date)),
            new Field<CDRStudy>(Field<CDRStudy>.PrivateGroup, 0x1011, s => Field<CDRStudy>.DateTimeText(s.Date), (s, v) => s.Date = Field<CDRStudy>.ParseDateTime(v)),
            new Field<CDRStudy>(0x0008, 0x1030, s => s.Description, (s, v) => s.Description = v),
            new Field<CDRStudy>(0x0008, 0x0090, s => s.ReferringPhysician, (s, v) => s.ReferringPhysician = v),
            new Field<CDRStudy>(0x0032, 0x4000, s => s.Comments, (s, v) => s.Comments = v),
        };

        internal CDRStudy(CDREntity patient) : base(patient)
        {
        }

        internal override int Level => 1;

        public string Description { get; set; } = "";

        public string Comments { get; set; } = "";

        public DateTime Date { get; set; } = DateTime.Now;

        public string ReferringPhysician { get; set; } = "";

        public string ViewSetUID { get; set; } = "";

        public DateTime UnlockDate { get; set; }

        public int ViewSetNumber { get; set; }

        // The number of the study's patient; setting it moves the study to the patient with that
        // number when the study is next saved.
        public int PatientNumber
        {
            get { return Parent?._number ?? 0; }
            set
            {
                var patient = Store.FindNumber(0, value);
                if (patient != null)
                {
                    _parent = patient;
                    _parentUid = patient._uid;
                }
            }
        }

        // Mono binds every interface slot, the vtable gap placeholders of Interop's copy included.
        public virtual void _VtblGap1_10() { }
        public virtual void _VtblGap2_2() { }
        public virtual void _VtblGap3_1() { }

        public ICDRPatient GetPatient()
        {
            return (ICDRPatient)Parent;
        }

        public ICDRSeries CreateSeries()
        {
            return new CDRSeries(this);
        }

        // Copies the study's own attributes, UID and view set UID included; the patient stays.
        public void CopyFrom(ICDRStudy pStudy)
        {
            var study = (CDRStudy)pStudy;
            UID = study.UID;
            Description = study.Description;
            Comments = study.Comments;
            Date = study.Date;
            ReferringPhysician = study.ReferringPhysician;
            ViewSetUID = study.ViewSetUID;
            UnlockDate = study.UnlockDate;
        }
    }

    public class CDRSeries : CDREntity, GartaNo.ICalmelinSeries, ICDRSeriesDB
    {
        internal static readonly Field<CDRSeries>[] Fields =
        {
            new Field<CDRSeries>(0x0020, 0x000E, s => s.UID, (s, v) => s.UID = v),
            new Field<CDRSeries>(0x0008, 0x0060, s => s.Modality, (s, v) => s.Modality = v),
            new Field<CDRSeries>(0x0020, 0x0011, s => s.Number, (s, v) => s.Number = v),
            new Field<CDRSeries>(0x0008, 0x0021, s => Field<CDRSeries>.DateText(s.Date)),
            new Field<CDRSeries>(Field<CDRSeries>.PrivateGroup, 0x1021, s => Field<CDRSeries>.DateTimeText(s.Date), (s, v) => s.Date = Field<CDRSeries>.ParseDateTime(v)),
            new Field<CDRSeries>(0x0008, 0x1050, s => s.Physician, (s, v) => s.Physician = v),
        };

        internal CDRSeries(CDREntity study) : base(study)
        {
        }

        internal override int Level => 2;

        public DateTime Date { get; set; } = DateTime.Now;

        public string Modality { get; set; } = "";

        public string Number { get; set; } = "";

        public string Physician { get; set; } = "";

        // Mono binds every interface slot, the vtable gap placeholders of Interop's copy included.
        public virtual void _VtblGap1_2() { }
        public virtual void _VtblGap2_6() { }
        public virtual void _VtblGap3_2() { }

        public ICDRStudy GetStudy()
        {
            return (ICDRStudy)Parent;
        }

        public ICDRImage CreateImage()
        {
            return new CDRImage(this);
        }

        public GartaNo.IOnepixViewSet CreateOnepixViewSet()
        {
            return new CDRViewSet(this);
        }

        public GartaNo.ICalmelinViewSet CreateCalmelinViewSet()
        {
            return new CDRViewSet(this);
        }

        // Copies the series' own attributes, UID included; the study stays.
        public void CopyFrom(ICDRSeries pSeries)
        {
            var series = (CDRSeries)pSeries;
            UID = series.UID;
            Date = series.Date;
            Modality = series.Modality;
            Number = series.Number;
            Physician = series.Physician;
        }

        // A new patient, study and series that are not saved, the parents of an unassigned image
        // or view set.
        internal static CDRSeries Unassigned(string modality)
        {
            return new CDRSeries(new CDRStudy(new CDRPatient())) { Modality = modality };
        }

        /// <summary>
        /// Writes the patient, study and series above a record into its DICOM form.
        /// </summary>
        internal static void WriteChain(DicomDataset dataset, CDREntity record)
        {
            var series = record.Parent as CDRSeries ?? new CDRSeries(null);
            var study = series.Parent as CDRStudy ?? new CDRStudy(null);
            var patient = study.Parent as CDRPatient ?? new CDRPatient();
            Field<CDRPatient>.Write(dataset, patient, CDRPatient.Fields);
            Field<CDRStudy>.Write(dataset, study, CDRStudy.Fields);
            Field<CDRSeries>.Write(dataset, series, Fields);
            dataset.AddOrUpdate(new DicomTag(Field<CDRSeries>.PrivateGroup, 0x1001), patient.FileUID);
            dataset.AddOrUpdate(DicomTag.StudyInstanceUID, study.FileUID);
            dataset.AddOrUpdate(DicomTag.SeriesInstanceUID, series.FileUID);
        }

        /// <summary>
        /// Gives the parents of an imported record the series, study and patient of the file. A
        /// saved parent stays; where the store holds the file's series, study or patient, that one
        /// takes the place of the unsaved parent; any other unsaved parent takes the file's values.
        /// </summary>
        internal static void ReadChain(DicomDataset dataset, CDREntity record)
        {
            var uidTags = new[] { new DicomTag(Field<CDRSeries>.PrivateGroup, 0x1001), DicomTag.StudyInstanceUID, DicomTag.SeriesInstanceUID };
            var child = record;
            for (var parent = child.Parent; parent != null && !Store.Contains(parent._uid); child = parent, parent = parent.Parent)
            {
                var uid = dataset.Contains(uidTags[parent.Level]) ? dataset.GetString(uidTags[parent.Level]) : "";
                if (Store.Contains(uid))
                {
                    child._parent = Store.Load(uid);
                    child._parentUid = uid;
                    return;
                }
                if (parent is CDRSeries series)
                {
                    Field<CDRSeries>.Read(dataset, series, Fields);
                }
                else if (parent is CDRStudy study)
                {
                    Field<CDRStudy>.Read(dataset, study, CDRStudy.Fields);
                }
                else
                {
                    Field<CDRPatient>.Read(dataset, (CDRPatient)parent, CDRPatient.Fields);
                }
            }
        }
    }
}
