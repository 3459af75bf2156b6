/*
 * Holds per-control calibration flags. AllCalibrated is true only when LT, RT, LS, RS and Motion
 * are all set, whatever IsCalibrationMode or CalStatus hold.
 */
namespace TELBELIO.CalleRen.Core.Models.CommandModels
{
    public class CalibrationInfo
    {
        public bool IsCalibrationMode { get; set; }
        public int CalStatus { get; set; }
        public bool Motion { get; set; }
        public bool LT { get; set; }
        public bool RT { get; set; }
        public bool LS { get; set; }
        public bool RS { get; set; }

        public bool AllCalibrated
        {
            get { return LT && RT && LS && RS && Motion; }
        }
    }
}
