/*
 * Holds visibility flags for the breadcrumb bar's items. A new instance shows only the breadcrumb,
 * and the two reset methods set groups of flags at once.
 */
namespace ZenreVio.ControlsEventArgs
{
    public class BreadCrumbSettings
    {
        public bool BreadCrumbVisible { get; set; }
        public bool SearchVisible { get; set; }
        public bool FullMiniViewVisible { get; set; }
        public bool FilterVisible { get; set; }
        public bool RefreshVisible { get; set; }
        public bool MusterCheckBoxesVisible { get; set; }
        public bool StatusCheckBoxVisible { get; set; }
        public bool CameraIconVisible { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public BreadCrumbSettings()
        {
            // Every other flag keeps the bool default of false.
            BreadCrumbVisible = true;
        }

        /// <summary>
        /// Resets the values to the specified visible value (defaults to false)
        /// </summary>
        /// <param name="visible"></param>
        public void Reset(bool visible = false)
        {
            // CameraIconVisible is not in this chain, so Reset leaves it at its current value.
            MusterCheckBoxesVisible = StatusCheckBoxVisible = RefreshVisible = FilterVisible = FullMiniViewVisible = SearchVisible = BreadCrumbVisible = visible;
        }

        public void ResetStatusBoardItems(bool visible = false)
        {
            // Only these four flags change; the breadcrumb, search, muster and camera flags keep
            // their values.
            RefreshVisible = StatusCheckBoxVisible = FilterVisible = FullMiniViewVisible = visible;
        }
    }
}
