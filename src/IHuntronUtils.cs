/*
 * Declares the probe-station operations Server calls. HuntronUtils implements them for the
 * hardware, and SimulatedUtils implements them by keeping positions and camera settings in memory.
 * Server picks one at startup and calls only through this interface. Query methods return readings
 * through ref parameters.
 */
using HuntronProber;

public interface IHuntronUtils
{
    void Initalize();
    void moveXYXYPositionMSI(double z1_x, double z1_y, double z2_x, double z2_y);
    void moveZZPositionMSI(double z1_z, double z2_z);
    void initMSI(Prober prober);
    /// <summary>
    /// Optional-parameter defaults declared here are the ones applied when calling through the
    /// interface, not those of the implementing class.
    /// </summary>
    void setCorrectionStepsMSI(int numXYcorrectionSteps, int numiRScorrectionSteps, int numZcorrectionSteps = 0);
    void setCommonsMSI(int common1 = 0, int common2 = 0);
    void setStepsPerSecondMSI(int XYsps, int Zsps);
    void setAccuracyMSI(int XYaccuracy, int Zaccuracy);
    void enabledProbesMSI(bool z1_isEnabled, bool z2_isEnabled);
    void trackerConnectionMSI(bool bInternal, bool bChannelA, bool bSignal);
    void driveEnable5VMSI(int zHead = 1, bool drive1 = false, bool drive2 = false, bool drive3 = false, bool drive4 = false);
    void driveEnable24VMSI(int zHead = 1, bool drive1 = false, bool drive2 = false, bool drive3 = false, bool drive4 = false);
    /// <summary>
    /// The four ref coordinates carry the reading back; the trailing options keep these defaults
    /// when Server calls it.
    /// </summary>
    void queryXYXYMSI(ref double z1_x, ref double z1_y, ref double z2_x, ref double z2_y, bool X2Y2 = false, int delay = -1, bool Z = false);
    void queryZZMSI(ref double z1Location, ref double z2Location);

    void initXYHomeMSI();
    void initZHomeMSI();
    void resetMSI();
    void closeMSI();
    void initCamerasMSI();
    void limitSwitchXYXYMSI(bool x1Switch, bool y1Switch, bool x2Switch, bool y2Switch);
    void limitSwitchZZMSI(bool z1Switch, bool z2Switch);
    void convertXY1toXY2MSI(ref double x1, ref double y1, bool probe);
    void convertXY2toXY1MSI(ref double x2, ref double y2, bool probe);
    System.Drawing.Bitmap captureImage(int CameraIndex);
    void closeCamera(int CameraIndex);
    void cameraSettings(int cameraIndex, int iExposure, int iGain, int iGamma, int iHue, int iSaturation);
    void getCameraSettings(int cameraIndex, ref int iExposure, ref int iGain, ref int iGamma, ref int iHue, ref int iSaturation);
}
