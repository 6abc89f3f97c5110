using System;
using System.Windows.Forms;
using System.Drawing;
using Point = SysaLix.Geometry.Point;
using Matrix2x3 = SysaLix.Geometry.Matrix2x3;
using Matrix3x3 = SysaLix.Geometry.Matrix3x3;
using SysaLix.Geometry;

namespace EVSArithmCaller
{
    static class Program
    {  
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Test entry point: it loads a local image and runs burr detection along three points
            // that lie roughly on one line.
            Bitmap a = new Bitmap("D:\\临时\\新建文件夹\\1.png");
            PointF[] apc = new PointF[3];
            apc[0].X = 133.09943f; apc[0].Y = 243.34763f;
            apc[1].X = 200.03278f; apc[1].Y = 246.6746f;
            apc[2].X = 266.96613f; apc[2].Y = 250.00159f;
            EVSArithm.FlawInfo[] pcFlaws;
            EVSArithm.Instance.detectBorderBurrs(a, apc, 1, 10, 20, 20, 30, out pcFlaws, null);
        }
    }

}
