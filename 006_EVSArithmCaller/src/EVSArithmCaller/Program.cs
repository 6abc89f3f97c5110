using System;
using System.Windows.Forms;
using System.Drawing;
using SysaLix.Geometry;

namespace EVSArithmCaller
{
    static class Program
    {  
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Test entry point: it loads an image (the first argument, else the local default), turns
            // it into 8-bit gray and runs burr detection along three points that lie roughly on one line.
            Bitmap pcBmp = new Bitmap(args.Length > 0 ? args[0] : "D:\\临时\\新建文件夹\\1.png");
            if (!EVSArithm.Instance.DIB2Gray(ref pcBmp))
            {
                Console.WriteLine(EVSArithm.LastError);
                return;
            }
            PointF[] apc = new PointF[3];
            apc[0].X = 133.09943f; apc[0].Y = 243.34763f;
            apc[1].X = 200.03278f; apc[1].Y = 246.6746f;
            apc[2].X = 266.96613f; apc[2].Y = 250.00159f;
            EVSArithm.FlawInfo[] pcFlaws;
            if (!EVSArithm.Instance.detectBorderBurrs(pcBmp, apc, 1, 10, 20, 20, 30, out pcFlaws, null))
            {
                Console.WriteLine(EVSArithm.LastError);
                return;
            }
            Console.WriteLine("Flaws: " + pcFlaws.Length);
            foreach (EVSArithm.FlawInfo f in pcFlaws)
                Console.WriteLine("x={0} y={1} width={2} height={3} angle={4} size={5}", f.x, f.y, f.width, f.height, f.angle, f.size);
        }
    }

}
