/*
 * A label that carries an Exclude flag alongside its text.
 */
using System;
using System.Windows.Forms;

namespace NORVOTRO.Templates
{
  public class FieldLabel : System.Windows.Forms.Label
  {
    #region [Constructor]
    #endregion
    #region [Properties]
    public Boolean Exclude { get; set; }
    #endregion   
    #region [Support]

    #endregion
  }
}
