/*
 * Wraps a GartaNo viewset, copying its name, date, size, modality and UID into fields at
 * construction; setters write each change to both the field and the wrapped viewset. Its items are
 * wrapped once and parented to this object. Add, Remove, AddSeriesUID and RemoveSeriesUID keep the
 * item list and the series UID set in step with the wrapped viewset. Saves and deletes go through
 * the factory's UpdateStrategy, and export runs on the thread pool.
 */
using System;
using System.Collections.Generic;
using GartaNo;
using System.Threading.Tasks;
using DalviLio.Exceptions;

namespace DalviLio
{
  public class CalmelinViewSet :
    ICalmelinViewSet, IDicomImage, ICDRLegacy
  {
    /// <summary>
    /// Wrappers for the wrapped viewset's items, kept in its order.
    /// </summary>
    private List<ICalmelinViewSetItem> _viewSetItems;
    private GartaNo.ICalmelinViewSet _calmelinVS;
    private ICalmelinSeries _series;
    private DateTime _date;
    private int _height;
    private int _width;
    private string _modality;
    private string _templateUUID;
    private string _uid;
    private string _name;
    /// <summary>
    /// Local copy of the viewset's series UIDs; a UID listed twice in the wrapped viewset is held
    /// once here.
    /// </summary>
    private HashSet<string> _seriesUIDs = new HashSet<string>();

    public System.Collections.Generic.IReadOnlyList<ICalmelinViewSetItem> ViewSetItems
    {
      // A read-only view of the list, not a copy, so later Add and Remove calls show through it.
      get { return _viewSetItems.AsReadOnly(); }
    }

    public DateTime Date
    {
      get { return _date; }
    }

    public int Width
    {
      get
      {
        return _width;
      }
      set
      {
        _width = value;
        _calmelinVS.Width = value;
      }
    }

    public int Height
    {
      get
      {
        return _height;
      }
      set
      {
        _height = value;
        _calmelinVS.Height = value;
      }
    }

    public string Modality
    {
      get { return _modality; }
      set
      {
        _modality = value;
        _calmelinVS.Modality = value;
      }
    }

    public string UID
    {
      get { return _uid; }
      set
      {
        _uid = value;
        _calmelinVS.UID = value;
      }
    }

    public bool IsLegacy
    {
      get
      { return false; }
    }

    public ICalmelinSeries Series
    {
      get
      {
        // Rebuilt when none is cached or when the wrapped viewset's series has a non-empty UID, so
        // in that case every read wraps again.
        if (_series == null ||
            !string.IsNullOrEmpty(_calmelinVS.GetSeries()?.UID))
          _series = DalviLioFactory.Instance.WrapCDRSeries(_calmelinVS.GetSeries(),
                                                            false);
        return _series;
      }
      set
      {
        _series = value;
        // The new series is handed to the update strategy; the setter returns without waiting for
        // that task.
        DalviLioFactory.Instance.UpdateStrategy.UpdateAsync(_series, true);
      }
    }

    public string Name
    {
      get { return _name; }
      set
      {
        _name = value;
        _calmelinVS.ViewName = value;
      }
    }

    public string TemplateUUID
    {
      // Reads and writes the wrapped viewset directly, not the field filled by the constructor.
      get { return _calmelinVS.TemplateUUID; }
      set { _calmelinVS.TemplateUUID = value; }
    }
    internal CalmelinViewSet()
    {
    }

    internal CalmelinViewSet(GartaNo.ICalmelinViewSet calmelinVS)
    {
      _calmelinVS = calmelinVS;
      _name = _calmelinVS.ViewName;
      _date = _calmelinVS.Date;
      _height = _calmelinVS.Height;
      _width = _calmelinVS.Width;
      _modality = _calmelinVS.Modality;
      _templateUUID = _calmelinVS.TemplateUUID;
      _uid = _calmelinVS.UID;
      int seriesCount = _calmelinVS.SeriesCount;
      for (int i = 0; i < seriesCount; i++)
      {
        var uid = _calmelinVS.GetSeriesUID((short)i);
        _seriesUIDs.Add(uid);
      }
      _viewSetItems = new List<ICalmelinViewSetItem>();
      foreach (GartaNo.ICalmelinViewSetItem item in calmelinVS)
      {
        ICalmelinViewSetItem vsItem =
            DalviLioFactory.Instance.WrapCalmelinViewSetItem(item, false);
          vsItem.ViewSet = this;
          _viewSetItems.Add(vsItem);
      }
    }

    public void Add(ICalmelinViewSetItem calmelinViewSetItem)
    {
      // The item is parented, added to the local list, then added to the wrapped viewset.
      calmelinViewSetItem.ViewSet = this;
      _viewSetItems.Add(calmelinViewSetItem);
      // Only items created by OnepixViewSetItem can be added; any other ICalmelinViewSetItem
      // makes the cast throw.
      _calmelinVS.Add((GartaNo.CalmelinViewSetItem)((OnepixViewSetItem)calmelinViewSetItem)._viewSetItem);
    }

    public void Remove(ICalmelinViewSetItem calmelinViewSetItem)
    {
      // The item leaves the local list first, so it is gone from it even when the exception below
      // is thrown.
      _viewSetItems.Remove(calmelinViewSetItem);
      if (_calmelinVS != null)
      {
        var item = ((OnepixViewSetItem)calmelinViewSetItem)._viewSetItem;

        var count = _calmelinVS.Count;
        var matchIndex = -1;
        // Items are numbered from 1 and matched by reference. The loop runs to the end, so if one
        // object sits at indexes 2 and 4, index 4 is removed; no match leaves the wrapped viewset
        // as it was.
        for (int i = 1; i <= count; i++)
        {
          if (ReferenceEquals(item, _calmelinVS[i]))
          {
            matchIndex = i;
          }
        }
        if (matchIndex > 0)
        {
          _calmelinVS.Remove(matchIndex);
        }
      }
      else
      {
        throw new Exceptions.CalmelinImageUpdateException("Removing ViewSetItems from CDRViewSet not supported");
      }
    }
    public async Task UpdateAsync()
    {
      await DalviLioFactory.Instance.UpdateStrategy.UpdateAsync(this, false);
    }

    internal void AddSeriesUID(string seriesUID)
    {
      // A UID already held is ignored and not passed on, so each UID reaches the wrapped viewset
      // once through this method.
      if (!_seriesUIDs.Contains(seriesUID))
      {
        _seriesUIDs.Add(seriesUID);
        _calmelinVS.AddSeriesUID(seriesUID);
      }
    }

    public void RemoveSeriesUID(string seriesUID)
    {
      if (_seriesUIDs.Contains(seriesUID))
      {
        _seriesUIDs.Remove(seriesUID);
      }
      // Passed to the wrapped viewset even when the UID was not in the local set.
      _calmelinVS.RemoveSeriesUID(seriesUID);
    }

    public IEnumerable<string> GetSeriesUIDs()
    {
      // Returns the live set rather than a copy.
      return _seriesUIDs;
    }

    public object GetLegacyObject()
    {
      return _calmelinVS;
    }

    public async Task ExportAsync(string path, ImageExportType type = ImageExportType.Dicom)
    {
      CalmelinImageExportException exportException = null;
      // The export runs on the thread pool, and any failure is kept in a local and thrown after
      // the await. Only DICOM is handled; any other type ends in an export exception.
      await Task.Run(() =>
      {
        switch (type)
        {
          case ImageExportType.Dicom:
            {
              if (!_calmelinVS.ExportDicom(path))
              {
                exportException = new CalmelinImageExportException(
                    $"Unable to export DICOM file '{path}'");
              }
            }
            break;
          default:
            {
              exportException = new CalmelinImageExportException(
                  $"Export type: '{type}' not yet supported for viewsets");
            }
            break;
        }
      });

      if (null != exportException)
        throw exportException;
    }

    public async Task DeleteAsync(bool recurse = false, bool purge = false)
    {
      await DalviLioFactory.Instance.UpdateStrategy.DeleteAsync(this, recurse, purge);
    }
  }
}
