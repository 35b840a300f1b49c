/*
 * A panel that holds a reference to its TemplateDialogEntry.
 */
using System.Windows.Forms;

namespace NORVOTRO.Templates
{
  public class FieldPanel : Panel
  {
    #region [Variables]
    public TemplateDialogEntry FEntry;
    #endregion
    #region [Constructor]
    #endregion
    #region [Properties]
    #endregion
    #region [Support]
    #endregion

  }
}
