/*
 * Simulates the probe station in memory so the server can run without hardware. Moves store the
 * requested coordinates and queries return them. Camera settings are kept in one flat array for
 * two cameras, and captureImage draws a fixed test bitmap; the remaining hardware calls do
 * nothing. Initalize and initMSI both reset the XY position, to different second-probe X values.
 * Neither touches the Z heights, which start at 0.
 */
using System;
using HuntronCamera;
using HuntronProber;

public class SimulatedUtils : IHuntronUtils
{
    /// <summary>
    /// The order is probe 1 X, probe 1 Y, probe 2 X, probe 2 Y, matching the query and move
    /// parameters.
    /// </summary>
    double[] xy = new double[4];
    double[] zz = new double[2];
    /// <summary>
    /// Each camera has six slots: camera 0 uses 1 to 5 and camera 1 uses 7 to 11, for exposure,
    /// gain, gamma, hue and saturation. Slots 0 and 6 are never written.
    /// </summary>
    int[] savedCameraSettings = new int[6 * 2];

    public void Initalize()
    {
        xy[0] = 0;
        xy[1] = 0;
        xy[2] = 400000;
        xy[3] = 0;

        // Seeds gain 261 and gamma 1 for both cameras, at offsets 2 and 3 of each block.
        savedCameraSettings[2] = 261;
        savedCameraSettings[8] = 261;
        savedCameraSettings[3] = 1;
        savedCameraSettings[9] = 1;
    }
    public void moveXYXYPositionMSI(double z1_x, double z1_y, double z2_x, double z2_y)
    {
        xy[0] = z1_x;
        xy[1] = z1_y;
        xy[2] = z2_x;
        xy[3] = z2_y;
    }
    public void moveZZPositionMSI(double z1_z, double z2_z)
    {
        zz[0] = z1_z;
        zz[1] = z2_z;
    }

    public void initMSI(Prober prober)
    {
        xy[0] = 0;
        xy[1] = 0;
        xy[2] = 4000;
        xy[3] = 0;
    }
    public void setCorrectionStepsMSI(int numXYcorrectionSteps, int numiRScorrectionSteps, int numZcorrectionSteps = 0)
    {

    }
    public void setCommonsMSI(int common1 = 0, int common2 = 0)
    {

    }
    public void setStepsPerSecondMSI(int XYsps, int Zsps)
    {

    }
    public void setAccuracyMSI(int XYaccuracy, int Zaccuracy)
    {

    }
    public void enabledProbesMSI(bool z1_isEnabled, bool z2_isEnabled)
    {

    }
    public void trackerConnectionMSI(bool bInternal, bool bChannelA, bool bSignal)
    {

    }
    public void driveEnable5VMSI(int zHead = 1, bool drive1 = false, bool drive2 = false, bool drive3 = false, bool drive4 = false)
    {

    }
    public void driveEnable24VMSI(int zHead = 1, bool drive1 = false, bool drive2 = false, bool drive3 = false, bool drive4 = false)
    {

    }
    public void queryXYXYMSI(ref double z1_x, ref double z1_y, ref double z2_x, ref double z2_y, bool X2Y2 = false, int delay = -1, bool Z = false)
    {
        z1_x = xy[0];
        z1_y = xy[1];
        z2_x = xy[2];
        z2_y = xy[3];
    }
    public void queryZZMSI(ref double z1Location, ref double z2Location)
    {
        z1Location = zz[0];
        z2Location = zz[1];
    }

    public void initXYHomeMSI()
    {

    }
    public void initZHomeMSI()
    {
    }
    public void resetMSI()
    {

    }
    public void closeMSI()
    {

    }
    public void initCamerasMSI()
    {

    }

    public void limitSwitchXYXYMSI(bool x1Switch, bool y1Switch, bool x2Switch, bool y2Switch)
    {

    }
    public void limitSwitchZZMSI(bool z1Switch, bool z2Switch)
    {

    }
    public void convertXY1toXY2MSI(ref double x1, ref double y1, bool probe)
    {

    }
    public void convertXY2toXY1MSI(ref double x2, ref double y2, bool probe)
    {

    }
    public void printTest(System.String str)
    {

    }
	public System.Drawing.Bitmap captureImage(int CameraIndex)
	{
		// Returns a new 1024x768 24-bit bitmap with "Test" drawn in red. The caller owns the
		// bitmap, while the font and graphics are released here.
		System.Drawing.Bitmap exampleBitmap = new System.Drawing.Bitmap(1024, 768, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
		System.Drawing.Graphics graphics = System.Drawing.Graphics.
		            FromImage(exampleBitmap);

		graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
		graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
		graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

		/* Create string to draw. */
		System.String drawString = "Test";

		/* Create font. */
		System.Drawing.Font drawFont = new System.Drawing.Font("Tahoma", 200);

		/* Create rectangle to draw in. */
		System.Drawing.RectangleF drawRect = new System.Drawing.RectangleF(
		    0, 0,
		    exampleBitmap.Width, exampleBitmap.Height);

		/* Draw string to bitmap. */
		graphics.DrawString(drawString, drawFont, System.Drawing.Brushes.Red, drawRect);


		// Flushing before disposal makes sure the drawing is complete in the bitmap that is
		// returned.
		graphics.Flush();
		drawFont.Dispose();
		graphics.Dispose();

		return exampleBitmap;
	}
    public void closeCamera(int CameraIndex)
    {
    }
    public void cameraSettings(int cameraIndex, int iExposure, int iGain, int iGamma, int iHue, int iSaturation)
    {
		// Camera index 1 gives i = 6 and slots 7 to 11. Index 2 or above, or any negative index,
		// falls outside the 12-slot array and throws IndexOutOfRangeException, which Server
		// reports as an error reply.
		int i = cameraIndex * 6;
		savedCameraSettings[1+ i] = iExposure;
		savedCameraSettings[2 + i] = iGain;
		savedCameraSettings[3 + i] = iGamma;
		savedCameraSettings[4 + i] = iHue;
		savedCameraSettings[5 + i] = iSaturation;
    }

    public void getCameraSettings(int cameraIndex, ref int iExposure, ref int iGain, ref int iGamma, ref int iHue, ref int iSaturation)
    {
		// Uses the same layout, so untouched slots read as 0 unless Initalize seeded them.
		int i = cameraIndex * 6;
		iExposure = savedCameraSettings[1 + i];
		iGain = savedCameraSettings[2 + i];
		iGamma = savedCameraSettings[3 + i];
		iHue = savedCameraSettings[4 + i];
		iSaturation = savedCameraSettings[5 + i];
    }
}
