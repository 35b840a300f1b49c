/*
 * What the reconciliation sections ask of their rows: matching a row of one list against another
 * (IMatchable), selection (ISelectable), stubs still to be filled (IMayBeStub), active state
 * (IActivatable), the document's rows (ISourceObject) and the reconciled rows (IReconciledObject).
 */
using System.ComponentModel;

namespace sydeLor.Model
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }

    public interface IMatchable : ISelectable
    {
        bool IsMatch(IMatchable other);
    }

    public interface IMayBeStub
    {
        bool IsRecordStub { get; set; }
    }

    public interface IActivatable
    {
        bool IsActive { get; set; }
    }

    public interface ISourceObject : IActivatable, ISelectable, INotifyPropertyChanged
    {
        bool Reviewed { get; set; }
    }

    public interface IReconciledObject
    {
        RpmsActions RpmsActionCode { get; set; }
        CcdaActions CcdaActionCode { get; set; }
        bool IsSigned { get; set; }
    }
}
