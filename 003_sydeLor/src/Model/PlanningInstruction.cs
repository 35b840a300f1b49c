/*
 * Models a problem's planning instruction with IEN links, status, signing and audit fields.
 * Setting Status also derives StatusName, and every signing flag derives from SignedDate, so
 * DateTime.MinValue means unsigned. Clone copies most fields into a new instance, and the
 * constructor stamps EnteredDate with the session host date.
 */
using System;

namespace sydeLor.Model
{
  public class PlanningInstruction : BaseModel, ICloneable
  {
    private WordProcessingField _texts = new WordProcessingField();

    public object Clone()
    {
      // The constructor runs first and sets EnteredDate from the host, then the initializer
      // overwrites it; StatusName is copied after Status, replacing the name the Status setter
      // derived. RowNumber, Type, IsSelected and IsSaved are not copied.
      PlanningInstruction newPI = new PlanningInstruction()
      {
        EnteredDate = this.EnteredDate,
        Comments = this.Comments,
        EnteredBy = this.EnteredBy,
        IEN = this.IEN,
        ProblemIEN = this.ProblemIEN,
        PatientIEN = this.PatientIEN,
        OldIEN = this.OldIEN,
        ProviderIEN = this.ProviderIEN,
        Status = this.Status,
        StatusName = this.StatusName,
        Texts = this.Texts,
        StatusIEN = this.StatusIEN,
        ReasonEnteredInError = this.ReasonEnteredInError,
        OtherReason = this.OtherReason,
        Event = this.Event,
        SignedDate = this.SignedDate
      };

      return newPI;
    }

    public int RowNumber { get; set; }

    public string PatientIEN { get; set; }

    public string ProblemIEN { get; set; }

    public string Type { get; set; }

    public string IEN { get; set; }

    public DateTime Event { get; set; }

    public string ProviderIEN { get; set; }

    //- A (Active) - I (Inactive) - E (Entered in Error) - R (Replaced) - M (Met)
    public string StatusIEN { get; set; }

    private string _status;
    public string Status
    {
      get
      {
        return _status;
      }
      set
      {
        // Matching is case-sensitive: "a" or null yields StatusName Unknown, while the raw value
        // is still stored.
        if(value != null)
        {
          switch(value)
          {
            case "A":
            {
              StatusName = "Active";
              break;
            }

            case "I":
            {
              StatusName = "Inactive";
              break;
            }

            case "E":
            {
              StatusName = "Entered in Error";
              break;
            }

            case "R":
            {
              StatusName = "Replaced";
              break;
            }

            case "M":
            {
              StatusName = "MET";
              break;
            }

            default:
            {
              StatusName = "Unknown";
              break;
            }
          }
        }
        else
        {
          StatusName = "Unknown";
        }

        // StatusName is set before _status, so its notification fires before the Status one; both
        // fire even when the value is unchanged.
        _status = value;
        NotifyPropertyChanged("Status");
      }
    }

    private string _statusName;
    public string StatusName
    {
      get
      {
        return _statusName;
      }
      set
      {
        _statusName = value;
        NotifyPropertyChanged("StatusName");
      }
    }

    //Convenience for OE MXM
    public string SignedStatus
    {
      get
      {
        // S or U depends only on whether SignedDate has been set.
        return IsSigned ? "S" : "U";
      }
    }

    //Convenience for OE MXM
    public string SignedStatusName
    {
      get
      {
        return IsSigned ? "Signed" : "Unsigned";
      }
    }

    public string EnteredBy { get; set; }

    public DateTime EnteredDate { get; set; }

    public string OldIEN { get; set; }

    public string ReasonEnteredInError { get; set; }

    public string OtherReason { get; set; }

    public string Comments { get; set; }

    //Don't need replacement Records
    public bool IsActive
    {
      get
      {
        // A null or empty status counts as active, and the upper-cased comparison makes "a" active
        // too.
        return (string.IsNullOrEmpty(this.Status) || this.Status.ToUpper() == "A");
      }
    }

    public bool IsSigned
    {
      get
      {
        // ReSharper disable once UnusedVariable
        DateTime sigDate = this.SignedDate;
        // An unset SignedDate stays at DateTime.MinValue, so new instructions are unsigned until a
        // date is assigned.
        return this.SignedDate != DateTime.MinValue;
      }
    }

    public bool IsUnSigned
    {
      get
      {
        return !(this.IsSigned);
      }
    }

    public bool IsActiveAndSigned
    {
      get
      {
        return this.IsActive && this.IsSigned;
      }
    }

    private DateTime _signedDate;
    public DateTime SignedDate
    {
      get
      {
        return _signedDate;
      }
      set
      {
        _signedDate = value;
        NotifyPropertyChanged("SignedDate");
      }
    }

    public WordProcessingField Texts
    {
      get
      {
        return this._texts;
      }
      set
      {
        this._texts = value;
      }
    }

    public bool IsSelected { get; set; }
    public bool IsSaved { get; set; }

    public PlanningInstruction()
    {
      DateTime dtb = FENLEVEL.VC.Common.VCInit.VCSession().HostDateTime;
      // Only the date part is kept, so the stored time of day is midnight.
      this.EnteredDate = dtb.Date;
    }
  }
}
