/*
 * Pairs a changed education with its previous value.
 */
using System.Runtime.InteropServices;

namespace NORVOTRO.Model
{
    [ComVisible(false)]
    public class EducationRecordDTO
    {
        public EducationRecord EducationRecord { get; set; }
        public string PreviousValue { get; set; }
    }
}
