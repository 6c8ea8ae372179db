using BrimeVik;

namespace MKWebUtilities
{
    /// <summary>
    /// Constants of the web controls.
    /// </summary>
    public class MKWebConstants
    {
        /// <summary>
        /// Other names of the DataField control types of a grid cell.
        /// </summary>
        public enum CellType
        {
            label = DataField.ControlType_Label,
            Link = DataField.ControlType_Link
        }
    }
}
