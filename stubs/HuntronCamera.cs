// Stand-in for the prober's camera library: only the error enum that HuntronUtils holds a field of.
namespace HuntronCamera
{
    public class HuntronCamera
    {
        public enum CameraError { }
    }
}
