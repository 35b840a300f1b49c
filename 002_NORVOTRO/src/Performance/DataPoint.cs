/*
 * Holds one timed sample for Profile to aggregate: the patient IEN it was taken for and how many
 * milliseconds it took.
 */
namespace NORVOTRO.Performance
{
    public class DataPoint
    {
        /// <summary>
        /// Gets or sets the time in milliseconds this selected operation took
        /// </summary>
        public int ExecutionMs { get; set; }
        /// <summary>
        /// Gets or sets the patient IEN that was displayed
        /// </summary>
        public int PatientIEN { get; set; }
    }
}
