// Stand-in for the prober's driver library (the HS-20USB two-head prober is not on these machines).
// It keeps the positions it was last moved to; every other call accepts its arguments and succeeds.
using System.Windows.Forms;

namespace HuntronProber
{
    public class Prober
    {
        public enum ProberError { ER_SS_NOERROR }
        public enum ProberPort { USB1 }
        public enum ProberSlot { PSLOT_DOUBLE }
        public enum ProberType { SS_HUNTRON }

        double[] xy = new double[4];
        double[] zz = new double[2];

        public ProberError Init(ProberType type, ProberPort port, bool option1, bool option2, string name, bool option3, bool option4, bool option5)
        {
            return ProberError.ER_SS_NOERROR;
        }
        public ProberError MoveXYXYPosition(ref double x1, ref double y1, ref double x2, ref double y2, bool wait, ref StatusBarPanel panel, bool option1, bool option2, bool option3, bool option4)
        {
            xy = new[] { x1, y1, x2, y2 };
            return ProberError.ER_SS_NOERROR;
        }
        public ProberError MoveZZPosition(ref double z1, ref double z2, ProberSlot slot, bool option1, bool option2)
        {
            zz = new[] { z1, z2 };
            return ProberError.ER_SS_NOERROR;
        }
        public ProberError QueryXYXY(ref double x1, ref double y1, ref double x2, ref double y2, bool X2Y2, int delay, bool Z)
        {
            x1 = xy[0];
            y1 = xy[1];
            x2 = xy[2];
            y2 = xy[3];
            return ProberError.ER_SS_NOERROR;
        }
        public ProberError QueryZZ(ref double z1, ref double z2, int delay)
        {
            z1 = zz[0];
            z2 = zz[1];
            return ProberError.ER_SS_NOERROR;
        }
        /// <summary>
        /// Homing here only zeroes the stored positions, so later queries report zeros. No motor is
        /// driven.
        /// </summary>
        public ProberError InitXYHome()
        {
            xy = new double[4];
            return ProberError.ER_SS_NOERROR;
        }
        public ProberError InitZHome()
        {
            zz = new double[2];
            return ProberError.ER_SS_NOERROR;
        }
        public ProberError Reset()
        {
            return ProberError.ER_SS_NOERROR;
        }
        public void Close()
        {
        }
        public void SetCorrectionSteps(int XYsteps, int iRSsteps, int Zsteps)
        {
        }
        public void SetCommons(int common1, int common2)
        {
        }
        public void SetStepsPerSecond(int XYsps, int Zsps)
        {
        }
        public void SetAccuracy(int XYaccuracy, int Zaccuracy)
        {
        }
        public void EnabledProbes(bool z1Enabled, bool z2Enabled)
        {
        }
        public void TrackerConnection(bool bInternal, bool bChannelA, bool bSignal)
        {
        }
        public void DriveEnable5V(int zHead, bool drive1, bool drive2, bool drive3, bool drive4)
        {
        }
        public void DriveEnable24V(int zHead, bool drive1, bool drive2, bool drive3, bool drive4)
        {
        }
        public ProberError LimitSwitchXYXY(bool x1Switch, bool y1Switch, bool x2Switch, bool y2Switch, bool option)
        {
            return ProberError.ER_SS_NOERROR;
        }
        public ProberError LimitSwitchZZ(bool z1Switch, bool z2Switch)
        {
            return ProberError.ER_SS_NOERROR;
        }
        public bool ConvertXY1ToXY2(ref double x, ref double y, bool probe)
        {
            return true;
        }
        public bool ConvertXY2ToXY1(ref double x, ref double y, bool probe)
        {
            return true;
        }
        public string ErrorMessage(ProberError error)
        {
            return error.ToString();
        }
    }
}
