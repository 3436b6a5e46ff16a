// The host's COM helpers, reached as GeneralUtil.ComApp.X (GeneralUtil is a namespace).
using Bentley.Interop.MicroStationDGN;

namespace milavan.BIMDesign.Core.GeneralUtil
{
    public static class ComApp
    {
        /// <summary>
        /// One COM application object, created when the class is first used and shared by every
        /// wrapper below, each of which only forwards its arguments to it.
        /// </summary>
        static readonly Application app = new ApplicationClass();

        public static Matrix3d Matrix3dZero() => app.Matrix3dZero();
        public static Point3d Point3dFromXYZ(double x, double y, double z) => app.Point3dFromXYZ(x, y, z);
        /// <summary>
        /// Both vectors are passed by ref because the interop method takes them that way.
        /// </summary>
        public static Matrix3d Matrix3dFromRotationBetweenVectors(ref Point3d v1, ref Point3d v2) => app.Matrix3dFromRotationBetweenVectors(ref v1, ref v2);
    }
}
