/*
 * Controls the physical probe station through the HuntronProber library and two cameras through
 * TIS imaging. The constructor only locates the prober's port. Initalize must run first, because
 * it creates the Prober and both camera controls that most other methods use; it then applies
 * fixed motion settings, homes the axes and starts both cameras. Prober calls wrapped in
 * _checkError turn any failure code into an exception carrying the prober's message, which Server
 * sends back as an error reply. The limit-switch calls instead leave the code in the error field.
 */
using System;
using HuntronCamera;
using HuntronProber;
using TIS.Imaging;
using System.Windows.Forms;
using System.Drawing;

public class HuntronUtils : IHuntronUtils
{
    public Prober gProber;
    public Prober.ProberError error;
    public Prober.ProberSlot pSlot;       
    public Prober.ProberPort port = Prober.ProberPort.USB1;
    TIS.Imaging.VCDHelpers.VCDSimpleProperty VCDProp0;
    TIS.Imaging.VCDHelpers.VCDSimpleProperty VCDProp1;
    TIS.Imaging.ICImagingControl icImagingControl0;
    TIS.Imaging.ICImagingControl icImagingControl1;
    /// <summary>
    /// Points at the property container of the camera opened last; disableAutomatics acts on it, so
    /// initCamerasMSI sets it before each call.
    /// </summary>
    TIS.Imaging.VCDHelpers.VCDSimpleProperty SimpleProperty;
    public HuntronCamera.HuntronCamera.CameraError ceError;
    public bool XYconversion;
    public HuntronUtils()
    {
        // The port comes from a scan of Plug and Play devices and is 0 when none matches.
        port = MyWMIQuery.findProberPort();
        Console.WriteLine("port:" + port);
    }
    public void Initalize()
    {
        Console.Write("init Test");
        gProber = new Prober();

        // Init runs first and throws on failure, so none of the following settings are applied to
        // an unopened prober.
        initMSI(gProber);  // call Prober.Init .. to start the probe station
        setCorrectionStepsMSI(3, 3, 0);
        // Besides setting speeds, this queries the current XY position and commands a move to it.
        setStepsPerSecondMSI(1000, 1000);
        setAccuracyMSI(50, 50);
        enabledProbesMSI(true, true);
        trackerConnectionMSI(false, true, true);
        driveEnable5VMSI(2);
        driveEnable24VMSI(2);
        // Both controls must exist before initCamerasMSI below uses them.
        icImagingControl0 = new TIS.Imaging.ICImagingControl();
        icImagingControl1 = new TIS.Imaging.ICImagingControl();

        //  movement inital position
        initZHomeMSI();
        initXYHomeMSI();

        // camera  inital position
        initCamerasMSI();
    }
    /// <summary>
    /// Only modes the camera reports as automatable are switched off, and only on the container
    /// SimpleProperty currently holds.
    /// </summary>
    public void disableAutomatics()
    {
        if (SimpleProperty.AutoAvailable(TIS.Imaging.VCDIDs.VCDID_Gain))
        {

            SimpleProperty.Automation[TIS.Imaging.VCDIDs.VCDID_Gain] = false;
        }
        if (SimpleProperty.AutoAvailable(TIS.Imaging.VCDIDs.VCDID_WhiteBalance))
        {
            SimpleProperty.Automation[TIS.Imaging.VCDIDs.VCDID_WhiteBalance] = false;
        }
        if (SimpleProperty.AutoAvailable(TIS.Imaging.VCDIDs.VCDID_Brightness))
        {
            SimpleProperty.Automation[TIS.Imaging.VCDIDs.VCDID_Brightness] = false;
        }
        if (SimpleProperty.AutoAvailable(TIS.Imaging.VCDIDs.VCDID_Gamma))
        {
            SimpleProperty.Automation[TIS.Imaging.VCDIDs.VCDID_Gamma] = false;
        }
    }
    public void moveXYXYPositionMSI(double z1_x, double z1_y, double z2_x, double z2_y)
    {
        // A fresh panel fills the ref parameter. The coordinates are local copies, so any change
        // the library makes to them does not reach the caller.
        StatusBarPanel pSBP = new StatusBarPanel();
        _checkError(gProber.MoveXYXYPosition(
            ref z1_x, ref z1_y, ref z2_x, ref z2_y, true, ref pSBP, false, false, true, true));
    }
    public void moveZZPositionMSI(double z1_z, double z2_z)
    {
        _checkError(gProber.MoveZZPosition(
            ref z1_z, ref z2_z, Prober.ProberSlot.PSLOT_DOUBLE, false, false));
    }

    public void initMSI(Prober prober)
    {
        _checkError(prober.Init(Prober.ProberType.SS_HUNTRON,
            port, true, false, "", false, false, false));
    }
    public void setCorrectionStepsMSI(int numXYcorrectionSteps, int numiRScorrectionSteps, int numZcorrectionSteps = 0)
    {
        gProber.SetCorrectionSteps(numXYcorrectionSteps, numiRScorrectionSteps, numZcorrectionSteps);
    }
    public void setCommonsMSI(int common1 = 0, int common2 = 0)
    {
        gProber.SetCommons(common1, common2);
    }
    public void setStepsPerSecondMSI(int XYsps, int Zsps)
    {
        // Speeds above 3000 on either axis throw before anything is applied, so (3500, 1000)
        // leaves the prober unchanged. Lower values, including zero or negative ones, pass
        // straight to the prober.
        int MaxXYsps = 3000;
        int MaxZsps = 3000;

        if (XYsps > MaxXYsps)
        {
            XYsps = MaxXYsps;
            throw new ArgumentException("MaxXY speed can not be larger than " + MaxXYsps, "original");
        }
        if (Zsps > MaxZsps)
        {
            Zsps = MaxZsps;
            throw new ArgumentException("MaxZ speed can not be larger than " + MaxZsps, "original");
        }
        gProber.SetStepsPerSecond(XYsps, Zsps);
        double x1 = 0, y1 = 0, x2 = 0, y2 = 0;

        // After the new speed is set, the current XY position is read back and commanded as a move
        // target.
        queryXYXYMSI(ref x1, ref y1, ref x2, ref y2);
        moveXYXYPositionMSI(x1, y1, x2, y2);
    }
    public void setAccuracyMSI(int XYaccuracy, int Zaccuracy)
    {
        gProber.SetAccuracy(XYaccuracy, Zaccuracy);
    }
    public void enabledProbesMSI(Boolean z1_isEnabled, Boolean z2_isEnabled)
    {
        gProber.EnabledProbes(z1_isEnabled, z2_isEnabled);
    }
    public void trackerConnectionMSI(bool bInternal, bool bChannelA, bool bSignal)
    {
        gProber.TrackerConnection(bInternal, bChannelA, bSignal);
    }
    public void driveEnable5VMSI(int zHead = 1, bool drive1 = false, bool drive2 = false, bool drive3 = false, bool drive4 = false)
    {
        gProber.DriveEnable5V(zHead, drive1, drive2, drive3, drive4);
    }
    public void driveEnable24VMSI(int zHead = 1, bool drive1 = false, bool drive2 = false, bool drive3 = false, bool drive4 = false)
    {
        gProber.DriveEnable24V(zHead, drive1, drive2, drive3, drive4);
    }
    public void queryXYXYMSI(ref double z1_x, ref double z1_y, ref double z2_x, ref double z2_y, bool X2Y2 = false, int delay = -1, bool Z = false)
    {
        _checkError(gProber.QueryXYXY(ref z1_x, ref z1_y, ref z2_x, ref z2_y, X2Y2, delay, Z));
    }
    public void queryZZMSI(ref double z1Location, ref double z2Location)
    {
        _checkError(gProber.QueryZZ(ref z1Location, ref z2Location, -1));
    }

    public void initXYHomeMSI()
    {
        _checkError(gProber.InitXYHome());
    }
    public void initZHomeMSI()
    {
        _checkError(gProber.InitZHome());
    }
    public void resetMSI()
    {
        _checkError(gProber.Reset());
    }
    public void closeMSI()
    {
        // Null-conditional, so Server's shutdown can call it even when Initalize never created a
        // prober.
        gProber?.Close();
    }
    /// <summary>
    /// Camera Methods
    /// </summary>
    public void initCamerasMSI()
    {
        // Camera 0 takes the first listed device at 7.5 frames per second; indexing needs at least
        // one device.
        icImagingControl0.Device = (string)icImagingControl0.Devices[0];
        icImagingControl0.DeviceFrameRate = 7.5f;
        icImagingControl0.LiveStart();
        SimpleProperty = VCDProp0 = TIS.Imaging.VCDHelpers.VCDSimpleModule.GetSimplePropertyContainer(icImagingControl0.VCDPropertyItems);
        disableAutomatics();

        //Check which camera is first camera
        int i = 0;
        // Skips listed devices equal to camera 0's, so camera 1 gets a different one; with list
        // [A, B] and camera 0 on A, i ends at 1. With no other device the index runs past the end
        // of the list.
        while (icImagingControl0.Device == (string)icImagingControl1.Devices[i])
        {
            i += 1;
        }

        //Second camera
        icImagingControl1.Device = (string)icImagingControl1.Devices[i];
        icImagingControl1.DeviceFrameRate = 7.5f;
        icImagingControl1.LiveStart();
        // From here on SimpleProperty refers to camera 1, so disableAutomatics now acts on it.
        SimpleProperty = VCDProp1 = TIS.Imaging.VCDHelpers.VCDSimpleModule.GetSimplePropertyContainer(icImagingControl1.VCDPropertyItems);
        disableAutomatics();
    }

    public void limitSwitchXYXYMSI(bool x1Switch, bool y1Switch, bool x2Switch, bool y2Switch)
    {
        // The result code is stored rather than checked, so a failure here raises no exception.
        error = gProber.LimitSwitchXYXY(x1Switch, y1Switch, x2Switch, y2Switch, false);
    }
    public void limitSwitchZZMSI(bool z1Switch, bool z2Switch)
    {
        error = gProber.LimitSwitchZZ(z1Switch, z2Switch);
    }
    public void convertXY1toXY2MSI(ref double x1, ref double y1, bool probe)
    {
        // The probe argument is replaced with false before use, so the caller's value has no
        // effect.
        probe = false;
        XYconversion = gProber.ConvertXY1ToXY2(ref x1, ref y1, probe);
    }
    public void convertXY2toXY1MSI(ref double x2, ref double y2, bool probe)
    {
        probe = false;
        XYconversion = gProber.ConvertXY2ToXY1(ref x2, ref y2, probe);
    }

    /// <summary>
    /// Any code other than ER_SS_NOERROR becomes a plain Exception carrying the prober's own
    /// message text.
    /// </summary>
    private void _checkError(Prober.ProberError error)
    {
        if (error != Prober.ProberError.ER_SS_NOERROR)
        {
            throw new Exception(gProber.ErrorMessage(error));
        }
    }
	public System.Drawing.Bitmap captureImage(int CameraIndex)
	{
		// Index 0 selects camera 0; every other value, negatives included, selects camera 1.
		if (CameraIndex == 0)
		{
			return _captureImageFromControl(icImagingControl0);
		}
		else
		{
			return _captureImageFromControl(icImagingControl1);               
		}
	}
    private System.Drawing.Bitmap _captureImageFromControl(ICImagingControl control)
    {
        // Snaps a single frame into memory, passing 1000 as the timeout, and returns the active
        // buffer's bitmap.
        control.MemorySnapImage(1000);
        return control.ImageActiveBuffer.Bitmap;
    }
    public void closeCamera(int CameraIndex)
    {
        if (CameraIndex == 0)
            icImagingControl0.LiveStop();
        else
            icImagingControl1.LiveStop();
    }
    /// <summary>
    /// Implemented explicitly, so it can be called only through IHuntronUtils, as Server does.
    /// Index 0 selects camera 0 and any other value camera 1; the property containers exist only
    /// after initCamerasMSI.
    /// </summary>
    void IHuntronUtils.cameraSettings(int cameraIndex, int iExposure, int iGain, int iGamma, int iHue, int iSaturation)
    {
        TIS.Imaging.VCDHelpers.VCDSimpleProperty vcd;
        if (cameraIndex == 0)
            vcd = VCDProp0;
        else
            vcd = VCDProp1;

        vcd.RangeValue[TIS.Imaging.VCDIDs.VCDID_Exposure] = iExposure;
        vcd.RangeValue[TIS.Imaging.VCDIDs.VCDID_Gain] = iGain;
        vcd.RangeValue[TIS.Imaging.VCDIDs.VCDID_Gamma] = iGamma;
        vcd.RangeValue[TIS.Imaging.VCDIDs.VCDID_Hue] = iHue;
        vcd.RangeValue[TIS.Imaging.VCDIDs.VCDID_Saturation] = iSaturation;
    }

    /// <summary>
    /// Reads back the same five range values that cameraSettings writes, with the same camera
    /// selection.
    /// </summary>
    public void getCameraSettings(int cameraIndex, ref int iExposure, ref int iGain, ref int iGamma, ref int iHue, ref int iSaturation)
    {
        TIS.Imaging.VCDHelpers.VCDSimpleProperty vcd;
        if (cameraIndex == 0)
            vcd = VCDProp0;
        else
            vcd = VCDProp1;

		iExposure = vcd.RangeValue[TIS.Imaging.VCDIDs.VCDID_Exposure];
		iGain = vcd.RangeValue[TIS.Imaging.VCDIDs.VCDID_Gain];
		iGamma = vcd.RangeValue[TIS.Imaging.VCDIDs.VCDID_Gamma];
		iHue = vcd.RangeValue[TIS.Imaging.VCDIDs.VCDID_Hue];
		iSaturation = vcd.RangeValue[TIS.Imaging.VCDIDs.VCDID_Saturation];
    }
}
