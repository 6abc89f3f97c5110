/*
 * Converts colours between 0–255 RGB, XYZ scaled so the reference white's Y is 255, CIE Lab, xy/uv
 * chromaticity and correlated colour temperature, and measures colour differences with several
 * formulas. RGB↔XYZ passes each channel through the gamma helpers and applies a 3×3 matrix row
 * chosen by RGBWorkSpace from two static tables. XYZ↔Lab divides or multiplies by a white chosen
 * by LightType, and RGB2Lab and Lab2RGB chain the two steps. Conversions clamp their inputs and
 * outputs with the valid* helpers, so out-of-range values are pulled into range rather than
 * rejected. The *_RGB difference methods other than delta_RGB first convert both colours to Lab
 * with the default sRGB_D65 workspace and D65 white; all members are static and share only the two
 * tables, which the class only reads.
 */
using System;
using System.Drawing;

namespace LuxmeterColorimeterCaller
{
    public class ColorTool
    {
        /// <summary>
        /// Row n holds the RGB→XYZ matrix for the RGBWorkSpace member whose value is n, so the 24
        /// rows line up with the 24 enum members in declaration order. Each row stores a 3×3 matrix
        /// row-major: entries 0–2 give X, 3–5 give Y and 6–8 give Z from linearized R, G, B. In row
        /// 14 (sRGB_D65) the three Y entries sum to 1.0000001, so linear white maps to a Y of about
        /// 255.
        /// </summary>
        private static float[,] s_MatrixRGB2XYZ = new float[,] {
        {0.5767309F, 0.1855540F, 0.1881852F, 0.2973769F, 0.6273491F, 0.0752741F, 0.0270343F, 0.0706872F, 0.9911085F},

        {0.4497288F, 0.3162486F, 0.1844926F, 0.2446525F, 0.6720283F, 0.0833192F, 0.0251848F, 0.1411824F, 0.9224628F}
        ,{0.6326696F, 0.2045558F, 0.1269946F, 0.2284569F, 0.7373523F, 0.0341908F, 0.0000000F, 0.0095142F, 0.8156958F}
        ,{0.6712537F, 0.1745834F, 0.1183829F, 0.3032726F, 0.6637861F, 0.0329413F, 0.0000000F, 0.0407010F, 0.7845090F}
        ,{0.4674162F, 0.2944512F, 0.1886026F, 0.2410115F, 0.6835475F, 0.0754410F, 0.0219101F, 0.0736128F, 0.9933071F}
        ,{0.4887180F, 0.3106803F, 0.2006017F, 0.1762044F, 0.8129847F, 0.0108109F, 0.0000000F, 0.0102048F, 0.9897952F}
        ,{0.5093439F, 0.3209071F, 0.1339691F, 0.2748840F, 0.6581315F, 0.0669845F, 0.0242545F, 0.1087821F, 0.6921735F}
        ,{0.6457711F, 0.1933511F, 0.1250978F, 0.2783496F, 0.6879702F, 0.0336802F, 0.0037113F, 0.0179861F, 0.8035125F}
        ,{0.6502043F, 0.1780774F, 0.1359384F, 0.3202499F, 0.6020711F, 0.0776791F, 0.0000000F, 0.0678390F, 0.7573710F}
        ,{0.5938914F, 0.2729801F, 0.0973485F, 0.2606286F, 0.7349465F, 0.0044249F, 0.0000000F, 0.0419969F, 0.7832131F}
        ,{0.6068909F, 0.1735011F, 0.2003480F, 0.2989164F, 0.5865990F, 0.1144845F, 0.0000000F, 0.0660957F, 1.1162243F}
        ,{0.4306190F, 0.3415419F, 0.1783091F, 0.2220379F, 0.7066384F, 0.0713236F, 0.0201853F, 0.1295504F, 0.9390944F}
        ,{0.7976749F, 0.1351917F, 0.0313534F, 0.2880402F, 0.7118741F, 0.0000857F, 0.0000000F, 0.0000000F, 0.8252100F}
        ,{0.3935891F, 0.3652497F, 0.1916313F, 0.2124132F, 0.7010437F, 0.0865432F, 0.0187423F, 0.1119313F, 0.9581563F}
        ,{0.4124564F, 0.3575761F, 0.1804375F, 0.2126729F, 0.7151522F, 0.0721750F, 0.0193339F, 0.1191920F, 0.9503041F}
        ,{0.7161046F, 0.1009296F, 0.1471858F, 0.2581874F, 0.7249378F, 0.0168748F, 0.0000000F, 0.0517813F, 0.7734287F}
        ,{0.6097559F, 0.2052401F, 0.1492240F, 0.3111242F, 0.6256560F, 0.0632197F, 0.0194811F, 0.0608902F, 0.7448387F}
        ,{0.4755678F, 0.3396722F, 0.1489800F, 0.2551812F, 0.6725693F, 0.0722496F, 0.0184697F, 0.1133771F, 0.6933632F}
        ,{0.4941816F, 0.3204834F, 0.1495550F, 0.2521531F, 0.6844869F, 0.0633600F, 0.0157886F, 0.0629304F, 0.7464909F}
        ,{0.4868870F, 0.3062984F, 0.1710347F, 0.1746583F, 0.8247541F, 0.0005877F, -0.0012563F, 0.0169832F, 0.8094831F}
        ,{0.6343706F, 0.1852204F, 0.1446290F, 0.3109496F, 0.5915984F, 0.0974520F, -0.0011817F, 0.0555518F, 0.7708399F}
        ,{0.4552773F, 0.3675500F, 0.1413926F, 0.2323025F, 0.7077956F, 0.0599019F, 0.0145457F, 0.1049154F, 0.7057489F}
        ,{0.4163290F, 0.3931464F, 0.1547446F, 0.2216999F, 0.7032549F, 0.0750452F, 0.0136576F, 0.0913604F, 0.7201920F}
        ,{0.4360747F, 0.3850649F, 0.1430804F, 0.2225045F, 0.7168786F, 0.0606169F, 0.0139322F, 0.0971045F, 0.7141733F}
        };

        /// <summary>
        /// Same 24-row layout and indexing as s_MatrixRGB2XYZ, read by XYZ2RGB to turn XYZ into
        /// linear R, G, B before the inverse gamma step. The two tables share indices, so a row
        /// added or moved in one must be mirrored in the other.
        /// </summary>
        private static float[,] s_MatrixXYZ2RGB = new float[,]
        {{2.0413690F, -0.5649464F, -0.3446944F, -0.9692660F, 1.8760108F, 0.0415560F,
            0.0134474F, -0.1183897F, 1.0154096F},
        {2.9515374F, -1.2894115F, -0.4738445F, -1.0851094F, 1.9908566F, 0.0372026F,
            0.0854934F, -0.2694964F, 1.0912975F}
        ,{1.7552599F, -0.4836786F, -0.2530000F, -0.5441336F, 1.5068789F, 0.0215528F,
            0.0063467F, -0.0175761F, 1.2256958F}
        ,{1.6832270F, -0.4282363F, -0.2360185F, -0.7710229F, 1.7065571F, 0.0446900F,
            0.0400013F, -0.0885376F, 1.2723640F}
        ,{2.7454669F, -1.1358136F, -0.4350269F, -0.9692660F, 1.8760108F, 0.0415560F,
            0.0112723F, -0.1139754F, 1.0132541F}
        ,{2.3706743F, -0.9000405F, -0.4706338F, -0.5138850F, 1.4253036F, 0.0885814F,
            0.0052982F, -0.0146949F, 1.0093968F}
        ,{2.6422874F, -1.2234270F, -0.3930143F, -1.1119763F, 2.0590183F, 0.0159614F,
            0.0821699F, -0.2807254F, 1.4559877F}
        ,{1.7603902F, -0.4881198F, -0.2536126F, -0.7126288F, 1.6527432F, 0.0416715F,
            0.0078207F, -0.0347411F, 1.2447743F}
        ,{1.7827618F, -0.4969847F, -0.2690101F, -0.9593623F, 1.9477962F, -0.0275807F,
            0.0859317F, -0.1744674F, 1.3228273F}
        ,{2.0043819F, -0.7304844F, -0.2450052F, -0.7110285F, 1.6202126F, 0.0792227F,
            0.0381263F, -0.0868780F, 1.2725438F}
        ,{1.9099961F, -0.5324542F, -0.2882091F, -0.9846663F, 1.9991710F, -0.0283082F,
            0.0583056F, -0.1183781F, 0.8975535F}
        ,{3.0628971F, -1.3931790F, -0.4757517F, -0.9692660F, 1.8760108F, 0.0415560F,
            0.0678775F, -0.2288548F, 1.0693490F}
        ,{1.3459433F, -0.2556075F, -0.0511118F, -0.5445989F, 1.5081673F, 0.0205351F,
            0.0000000F, 0.0000000F, 1.2118129F}
        ,{3.5053960F, -1.7394894F, -0.5439640F, -1.0690722F, 1.9778245F, 0.0351722F,
            0.0563200F, -0.1970226F, 1.0502026F}
        ,{3.2404542F, -1.5371385F, -0.4985314F, -0.9692660F, 1.8760108F, 0.0415560F,
            0.0556434F, -0.2040259F, 1.0572252F}
        ,{1.4628067F, -0.1840623F, -0.2743606F, -0.5217933F, 1.4472381F, 0.0677227F,
            0.0349342F, -0.0968930F, 1.2884100F}
        ,{1.9624274F, -0.6105343F, -0.3413404F, -0.9787684F, 1.9161415F, 0.0334540F,
            0.0286869F, -0.1406752F, 1.3487655F}
        ,{2.8510695F, -1.3605261F, -0.4708281F, -1.0927680F, 2.0348871F, 0.0227598F,
            0.1027403F, -0.2964984F, 1.4510659F}
        ,{2.6502856F, -1.2014485F, -0.4289936F, -0.9787684F, 1.9161415F, 0.0334540F,
            0.0264570F, -0.1361227F, 1.3458542F}
        ,{2.3638081F, -0.8676030F, -0.4988161F, -0.5005940F, 1.3962369F, 0.1047562F,
            0.0141712F, -0.0306400F, 1.2323842F}
        ,{1.8464881F, -0.5521299F, -0.2766458F, -0.9826630F, 2.0044755F, -0.0690396F,
            0.0736477F, -0.1453020F, 1.3018376F}
        ,{2.9603944F, -1.4678519F, -0.4685105F, -0.9787684F, 1.9161415F, 0.0334540F,
            0.0844874F, -0.2545973F, 1.4216174F}
        ,{3.3921940F, -1.8264027F, -0.5385522F, -1.0770996F, 2.0213975F, 0.0207989F,
            0.0723073F, -0.2217902F, 1.3960932F}
        ,{3.1338561F, -1.6168667F, -0.4906146F, -0.9787684F, 1.9161415F, 0.0334540F,
            0.0719453F, -0.2289914F, 1.4052427F} };
        /// <summary>
        /// Picks the white that Lab2XYZ and XYZ2Lab scale by; E has no case in either switch, so it
        /// keeps scale factors of 1 for all three channels.
        /// </summary>
        public enum LightType
        {
            A,
            C,
            E,
            D50,
            D55,
            D65
        }
        /// <summary>
        /// Each member's numeric value is the row index into both matrix tables, so inserting or
        /// reordering members changes which matrix every later member gets.
        /// </summary>
        public enum RGBWorkSpace
        {
            Adobe_RGB_1998_D65,
            AppleRGB_D65,
            Best_RGB_D50,
            Beta_RGB_D50,
            Bruce_RGB_D65,
            CIE_RGB_E,
            ColorMatch_RGB_D50,
            Don_RGB_4_D50,
            ECI_RGB_D50,
            Ekta_Space_PS5_D50,
            NTSC_RGB_C,
            PAL_SECAM_RGB_D65,
            ProPhoto_RGB_D50,
            SMPTE_C_RGB_D65,
            sRGB_D65,
            Wide_Gamut_RGB_D50,
            Adobe_RGB_1998_D50,
            AppleRGB_D50,
            Bruce_RGB_D50,
            CIE_RGB_D50,
            NTSC_RGB_D50,
            PAL_SECAM_RGB_D50,
            SMPTE_C_RGB_D50,
            sRGB_D50
        }

        /// <summary>
        /// Copies the nine coefficients of the chosen row into a new array; an enum value outside
        /// 0–23, for example from a cast integer, throws IndexOutOfRangeException.
        /// </summary>
        private static float[] getMatrixRGB2XYZ(RGBWorkSpace WorkSpace)
        {
            float[] matrix = new float[9];
            for (int i = 0; i < 9; i++)
                matrix[i] = s_MatrixRGB2XYZ[(int)WorkSpace,i];
            return matrix;
        }
        /// <summary>
        /// Same row copy as getMatrixRGB2XYZ, from the XYZ→RGB table.
        /// </summary>
        private static float[] getMatrixXYZ2RGB(RGBWorkSpace WorkSpace)
        {
            float[] matrix = new float[9];
            for (int i = 0; i < 9; i++)
                matrix[i] = s_MatrixXYZ2RGB[(int)WorkSpace, i];
            return matrix;
        }

        #region "颜色转换"

        /// <summary>
        /// RGB转换为灰度值
        /// </summary>
        /// <param name="Color"></param>
        /// <param name="Y"></param>
        public static void RGB2Gray(RGB Color, out float Y)
        {
            // The three weights add up to 1.0, so a grey input returns its own level; pure red
            // 255,0,0 gives 76.245. The result is not clamped.
            Y = 0.299F * Color.R + 0.587F * Color.G + 0.114F * Color.B;
        }

        /// <summary>
        /// RGB值范围调整
        /// </summary>
        /// <param name="R"></param>
        /// <param name="G"></param>
        /// <param name="B"></param>
        private static void validRGB(ref float R, ref float G, ref float B)
        {
            // Each channel is clamped to 0–255 in place, e.g. 300 becomes 255 and -4 becomes 0;
            // NaN fails both comparisons and passes through unchanged.
            if (R > 255)
                R = 255;
            if (R < 0)
                R = 0;
            if (G > 255)
                G = 255;
            if (G < 0)
                G = 0;
            if (B > 255)
                B = 255;
            if (B < 0)
                B = 0;
        }

        /// <summary>
        /// XYZ值范围调整
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="Z"></param>
        private static void validXYZ(ref float X, ref float Y, ref float Z)
        {
            // X and Z have no 255 ceiling: a white point's X or Z may lie above Y, e.g. Z of D65
            // white is 1.0888 × 255.
            if (X < 0)
                X = 0;
            if (Y > 255)
                Y = 255;
            if (Y < 0)
                Y = 0;
            if (Z < 0)
                Z = 0;
        }

        /// <summary>
        /// Lab值范围调整
        /// </summary>
        /// <param name="L"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private static void validLab(ref float L, ref float a, ref float b)
        {
            // L is held to 0–100 and a, b to -128..127; e.g. a = 140 becomes 127.
            if (L > 100)
                L = 100;
            if (L < 0)
                L = 0;
            if (a > 127)
                a = 127;
            if (a < -128)
                a = -128;
            if (b > 127)
                b = 127;
            if (b < -128)
                b = -128;
        }

        /// <summary>
        /// Linearizes one 0–255 channel: scale to 0–1, apply the power curve at 0.04 and above or a
        /// straight 0.077 slope below, then scale back to 0–255. Example: 5.1 → 0.02 → 0.00154 →
        /// 0.39, while 255 → 1 → 1 → 255.
        /// </summary>
        private static void gammaRGB(ref float V)
        {
            V /= 255f;
            // The branches meet here: 0.948 × 0.04 + 0.052 = 0.08992 and 0.08992^2.4 ≈ 0.00308,
            // which is about 0.04 × 0.077, so the curve has no jump at the switch.
            if (V >= 0.04f)
                V = (float)Math.Pow(0.948f * V + 0.052f, 2.4f);
            else
                V *= 0.077f;
            V *= 255f;
        }
        /// <summary>
        /// Reverses gammaRGB: the test V / 0.077 &gt;= 0.04 is V &gt;= 0.00308, the linear value
        /// where gammaRGB switched branches. So 0.39 goes back through the linear branch to 5.1,
        /// and 255 maps to (1 − 0.052) / 0.948 = 1, i.e. 255. A negative V from the matrix takes
        /// the linear branch and stays negative until validRGB clamps it.
        /// </summary>
        private static void gammaInvRGB(ref float V)
        {
            V /= 255f;
            if (V / 0.077f >= 0.04f)
                V = (float)(Math.Pow(V, 1 / 2.4f) - 0.052f) / 0.948f;
            else
                V = V / 0.077f;
            V *= 255f;
        }

        /// <summary>
        /// RGB转化为XYZ，用D65普通照明进行归一化。
        /// </summary>
        /// <param name="R"></param>
        /// <param name="G"></param>
        /// <param name="B"></param>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="Z"></param>
        /// <param name="WorkSpace"></param>
        public static void RGB2XYZ(float R, float G, float B, out float X, out float Y, out float Z,
                             RGBWorkSpace WorkSpace = RGBWorkSpace.sRGB_D65)
        {
            // Order: clamp, linearize each channel, then apply the workspace matrix row. With
            // sRGB_D65, white 255,255,255 stays 255 after gamma and gives X ≈ 242.4, Y ≈ 255 and Z
            // ≈ 277.6; validXYZ then caps only Y, so Z stays above 255.
            validRGB(ref R, ref G, ref B);
            gammaRGB(ref R);
            gammaRGB(ref G);
            gammaRGB(ref B);
            float[] matrix = getMatrixRGB2XYZ(WorkSpace);
            X = matrix[0] * R + matrix[1] * G + matrix[2] * B;
            Y = matrix[3] * R + matrix[4] * G + matrix[5] * B;
            Z = matrix[6] * R + matrix[7] * G + matrix[8] * B;
            validXYZ(ref X, ref Y, ref Z);
        }
        public static void XYZ2RGB(float X, float Y, float Z, out float R, out float G, out float B,
                             RGBWorkSpace WorkSpace = RGBWorkSpace.sRGB_D65)
        {
            // Steps run in the reverse order of RGB2XYZ: clamp XYZ, apply the inverse matrix to
            // get linear values, undo the gamma, then clamp to 0–255, which catches the negative
            // or over-255 channels the matrix can produce.
            validXYZ(ref X, ref Y, ref Z);
            float[] matrix = getMatrixXYZ2RGB(WorkSpace);
            R = matrix[0] * X + matrix[1] * Y + matrix[2] * Z;
            G = matrix[3] * X + matrix[4] * Y + matrix[5] * Z;
            B = matrix[6] * X + matrix[7] * Y + matrix[8] * Z;
            gammaInvRGB(ref R);
            gammaInvRGB(ref G);
            gammaInvRGB(ref B);
            validRGB(ref R, ref G, ref B);
        }

        /// <summary>
        /// xy转uv
        /// </summary>
        /// <param name="xy"></param>
        public static CIEuv xy2uv(CIExy xy)
        {
            // Both coordinates share the denominator -2x + 12y + 3; for x = y = 1/3 it is 6.333,
            // giving u ≈ 0.2105 and v ≈ 0.4737.
            var uv = new CIEuv();
            uv.u = 4 * xy.x / (-2 * xy.x + 12 * xy.y + 3);
            uv.v = 9 * xy.y / (-2 * xy.x + 12 * xy.y + 3);
            return uv;
        }

        /// <summary>
        /// RGB计算XY的修正值，返回修正后的xy值
        /// </summary>
        /// <param name="Srcxy"></param>
        /// <param name="SrcRGB"></param>
        /// <param name="DstRGB"></param>
        public static CIExy getCIExyByRGB(CIExy Srcxy, RGB SrcRGB, RGB DstRGB, RGBWorkSpace WorkSpace = RGBWorkSpace.sRGB_D65)
        {
            // Shifts Srcxy by the chromaticity difference between DstRGB and SrcRGB, both
            // converted through RGB2XYZ in the same workspace. Equal SrcRGB and DstRGB return
            // Srcxy unchanged. A black colour makes X + Y + Z zero, so its x and y become 0/0,
            // which is NaN in float arithmetic, and the result is NaN.
            float X1, Y1, Z1;
            RGB2XYZ(SrcRGB.R, SrcRGB.G, SrcRGB.B, out X1, out Y1, out Z1, WorkSpace);
            float X2, Y2, Z2;
            RGB2XYZ(DstRGB.R, DstRGB.G, DstRGB.B, out X2, out Y2, out Z2, WorkSpace);
            var xy1 = new CIExy();
            xy1.x = X1 / (X1 + Y1 + Z1);
            xy1.y = Y1 / (X1 + Y1 + Z1);
            var xy2 = new CIExy();
            xy2.x = X2 / (X2 + Y2 + Z2);
            xy2.y = Y2 / (X2 + Y2 + Z2);
            var xy = new CIExy();
            // Only the offset between the two RGB colours is added; their brightness plays no part
            // because x and y are divided by X + Y + Z.
            xy.x = Srcxy.x + (xy2.x - xy1.x);
            xy.y = Srcxy.y + (xy2.y - xy1.y);
            return xy;
        }

        /// <summary>
        /// Lab转XYZ，用D65普通照明进行归一化，d65区范围0-(255,255,255)
        /// </summary>
        /// <param name="L"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="Z"></param>
        public static void Lab2XYZ(float L, float a, float b, out float X, out float Y, out float Z, 
                             LightType LT = LightType.D65)
        {
            // Lab is clamped before the white is chosen. Mt is 1 for every illuminant, including
            // the uncased E, so Y always scales to 255 at L = 100.
            validLab(ref L, ref a, ref b);
            float St = 1;
            float Mt = 1;
            float Tt = 1;
            switch (LT)
            {
                case LightType.A:
                    St = 1.0985f;
                    Mt = 1.0000f;
                    Tt = 0.3558f;
                    break;
                case LightType.C:
                    St = 0.9807f;
                    Mt = 1.0000f;
                    Tt = 1.1822f;
                    break;
                case LightType.D50:
                    St = 0.9642f;
                    Mt = 1.0000f;
                    Tt = 0.8251f;
                    break;
                case LightType.D55:
                    St = 0.9568f;
                    Mt = 1.0000f;
                    Tt = 0.9214f;
                    break;
                case LightType.D65:
                    St = 0.9504f;
                    Mt = 1.0000f;
                    Tt = 1.0888f;
                    break;
            }
            // The white scaled to 0–255: for D65, Sl ≈ 242.35, Ml = 255 and Tl ≈ 277.64.
            float Sl = St * 255;
            float Ml = Mt * 255;
            float Tl = Tt * 255;
            float Fy, Fx, Fz;
            // Inverse of the Lab function: L = 100, a = b = 0 gives Fx = Fy = Fz = 1, so X, Y and
            // Z come out equal to the white above.
            Fy = (L + 16) / 116;
            Fx = a / 500 + Fy;
            Fz = Fy - b / 200;
            // 0.2069 cubed is about 0.008856, the threshold XYZ2Lab uses, so both methods switch
            // branches at the same point. When all three F values are at or below it, each channel
            // is rebuilt from L, a and b directly; e.g. L = 5, a = b = 0 gives Y = 5 / 903.3 × 255
            // ≈ 1.41.
            if (Fx <= 0.2069 && Fy <= 0.2069 && Fz <= 0.2069)
            {
                Y = L / 903.3f * Ml;
                X = (a / 3893.5f + L / 903.3f) * Sl;
                Z = (L / 903.3f - b / 1557.4f) * Tl;
            }
            else
            {
                // Otherwise each channel picks its own branch. 0.13793103 is 16/116, the offset
                // XYZ2Lab adds on its linear branch, so (F − 16/116) / 7.787 undoes that step.
                if (Fx <= 0.2069)
                    X = (Fx - 0.13793103f) / 7.787f * Sl;
                else
                    X = (float)Math.Pow(Fx,3) * Sl;
                if (Fy <= 0.2069)
                    Y = (Fy - 0.13793103f) / 7.787f * Ml;
                else
                    Y = (float)Math.Pow(Fy, 3) * Ml;
                if (Fz <= 0.2069)
                    Z = (Fz - 0.13793103f) / 7.787f * Tl;
                else
                    Z = (float)Math.Pow(Fz, 3) * Tl;
            }
            // The clamp limits Y to 255 and keeps X and Z at 0 or above; Z of D65 white stays
            // 1.0888 × 255.
            validXYZ(ref X, ref Y, ref Z);
        }

        /// <summary>
        /// XYZ转Lab，用D65普通照明进行归一化。
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="Z"></param>
        /// <param name="L"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="LT"></param>
        public static void XYZ2Lab(float X, float Y, float Z, out float L, out float a, out float b, 
                             LightType LT = LightType.D65)
        {
            // Clamping happens before the division by the white, so Fy is at most 1 and L cannot
            // exceed 100.
            validXYZ(ref X, ref Y, ref Z);
            float St = 1;
            float Mt = 1;
            float Tt = 1;
            switch (LT)
            {
                case LightType.A:
                    St = 1.0985f;
                    Mt = 1f;
                    Tt = 0.3558f;
                    break;
                case LightType.C:
                    St = 0.9807f;
                    Mt = 1f;
                    Tt = 1.1822f;
                    break;
                case LightType.D50:
                    St = 0.9642f;
                    Mt = 1f;
                    Tt = 0.8251f;
                    break;
                case LightType.D55:
                    St = 0.9568f;
                    Mt = 1f;
                    Tt = 0.9214f;
                    break;
                case LightType.D65:
                    St = 0.9504f;
                    Mt = 1f;
                    Tt = 1.0888f;
                    break;
            }
            // Dividing by the chosen white makes the white itself 1, 1, 1. D65 white 242.35, 255,
            // 277.64 gives L = 100, a = 0, b = 0, because Math.Pow(1, 0.33333) is exactly 1.
            X /= St * 255;
            Y /= Mt * 255;
            Z /= Tt * 255;
            float Fx, Fy, Fz;
            if (X > 0.008856f)
                Fx = (float)Math.Pow(X, 0.33333);
            else
                Fx = 7.787f * X + 0.13793103f;
            if (Y > 0.008856f)
                Fy = (float)Math.Pow(Y, 0.33333);
            else
                Fy = 7.787f * Y + 0.13793103f;
            if (Z > 0.008856)
                Fz = (float)Math.Pow(Z, 0.33333);
            else
                Fz = 7.787f * Z + 0.13793103f;
            // In the dark range L uses 903.3 × Y instead of 116 × Fy − 16. Both give about 4.52 at
            // Y = 0.005, so the switch is smooth.
            L = Y > 0.008856f ? 116.0f * Fy - 16 : 903.3f * Y;
            // a and b are scaled differences of the F values, so a colour whose X, Y, Z are in the
            // white's proportions gives a = b = 0.
            a = 500 * (Fx - Fy);
            b = 200 * (Fy - Fz);
            validLab(ref L, ref a, ref b);
        }

        /// <summary>
        /// RGB转化为Lab，用D65普通照明进行归一化。
        /// </summary>
        /// <param name="R"></param>
        /// <param name="G"></param>
        /// <param name="B"></param>
        /// <param name="L"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="WorkSpace"></param>
        public static void RGB2Lab(float R, float G, float B, out float L, out float a, out float b,
                                    RGBWorkSpace WorkSpace = RGBWorkSpace.sRGB_D65,
                                    LightType LT = LightType.D65)
        {
            // WorkSpace and LT are passed on independently: the white used by XYZ2Lab comes only
            // from LT, not from the workspace's name.
            validRGB(ref R, ref G, ref B);
            float X, Y, Z;
            RGB2XYZ(R, G, B, out X, out Y, out Z, WorkSpace);
            XYZ2Lab(X, Y, Z, out L, out a, out b, LT);
            validLab(ref L, ref a, ref b);
        }
        public static void Lab2RGB(float L, float a, float b, out float R, out float G, out float B,
                                    RGBWorkSpace WorkSpace = RGBWorkSpace.sRGB_D65,
                                    LightType LT = LightType.D65)
        {
            // The reverse chain: Lab2XYZ with LT, then XYZ2RGB with WorkSpace, which ends with its
            // own clamp to 0–255.
            validLab(ref L, ref a, ref b);
            float X, Y, Z;
            Lab2XYZ(L, a, b, out X, out Y, out Z, LT);
            XYZ2RGB(X, Y, Z, out R, out G, out B, WorkSpace);
            validRGB(ref R, ref G, ref B);
        }

        #endregion

        #region "色差"
    
        /// <summary>
        /// deltaE76色差公式，直接用RGB计算Lab值
        /// </summary>
        /// <param name="R1"></param>
        /// <param name="G1"></param>
        /// <param name="B1"></param>
        /// <param name="R2"></param>
        /// <param name="G2"></param>
        /// <param name="B2"></param>
        /// <returns></returns>
        public static float deltaE76_RGB(float R1, float G1, float B1, float R2, float G2, float B2)
        {
            // Converts both colours with the default sRGB_D65 workspace and D65 white, then takes
            // the straight Euclidean distance in Lab. White against black gives about 100: white
            // maps to L = 100 and black to L = 0, each with a and b near 0.
            float L1, a1, b1, L2, a2, b2;
            RGB2Lab(R1, G1, B1, out L1, out a1, out b1);
            RGB2Lab(R2, G2, B2, out L2, out a2, out b2);
            var da = a2 - a1;
            var db = b2 - b1;
            var dL = L2 - L1;
            return (float)Math.Sqrt(dL * dL + da * da + db * db);
        }

        /// <summary>
        /// deltaE76色差公式
        /// </summary>
        /// <param name="X1"></param>
        /// <param name="Y1"></param>
        /// <param name="Z1"></param>
        /// <param name="X2"></param>
        /// <param name="Y2"></param>
        /// <param name="Z2"></param>
        /// <returns></returns>
        public static float deltaE76(float X1, float Y1, float Z1, float X2, float Y2, float Z2)
        {
            // Inputs are XYZ on the 0–255 scale, read against the D65 white; the result is the
            // same whichever colour comes first.
            float L, a, b;
            XYZ2Lab(X1, Y1, Z1, out L, out a, out b);
            float L0, a0, b0;
            XYZ2Lab(X2, Y2, Z2, out L0, out a0, out b0);
            var da = a0 - a;
            var db = b0 - b;
            var dL = L0 - L;
            return (float)Math.Sqrt(dL * dL + da * da + db * db);
        }

        /// <summary>
        /// deltaE94色差公式
        /// </summary>
        /// <param name="R1"></param>
        /// <param name="G1"></param>
        /// <param name="B1"></param>
        /// <param name="R2"></param>
        /// <param name="G2"></param>
        /// <param name="B2"></param>
        /// <param name="Textile"></param>
        /// <returns></returns>
        public static float deltaE94_RGB(float R1, float G1, float B1, float R2, float G2, float B2, bool Textile = false)
        {
            // Textile only doubles kL, halving the weight of the lightness difference; kc and kh
            // stay 1.
            float L1, a1, b1, L2, a2, b2;
            RGB2Lab(R1, G1, B1, out L1, out a1, out b1);
            RGB2Lab(R2, G2, B2, out L2, out a2, out b2);
            float kL = 1.0f;
            float kc = 1.0f;
            float kh = 1.0f;
            if (Textile)
                kL = 2.0f;

            var da = a2 - a1;
            var db = b2 - b1;
            // sC and sH below come from C1 alone, so swapping the colours can change the result.
            // Example: equal L, a1 = 10, b1 = 0 and a2 = 20, b2 = 0 give C1 = 10, ΔC = 10, ΔH = 0
            // and sC = 1.45, so ΔE ≈ 6.90. Swapped, C1 = 20, sC = 1.9 and ΔE ≈ 5.26.
            var C1 = (float)CaiDu(a1, b1);
            var C2 = (float)CaiDu(a2, b2);
            var dCab = C2 - C1;
            var dL = L2 - L1;
            // ΔH² is taken as Δa² + Δb² − ΔC². It is zero when the two colours differ only in
            // chroma; float rounding can leave it slightly below zero, which counts as zero.
            var dHab = (float)Math.Sqrt(Math.Max(0, da * da + db * db - dCab * dCab));
            float sL = 1f;
            var sC = 1.0f + 0.045f * C1;
            var sH = 1.0f + 0.015f * C1;
            var dLKLsl = dL / (kL * sL);
            var dCkCsc = dCab / (kc * sC);
            var dHkHsh = dHab / (kh * sH);
            return (float)Math.Sqrt(dLKLsl * dLKLsl + dCkCsc * dCkCsc + dHkHsh * dHkHsh);
        }
        /// <summary>
        /// Same arithmetic as deltaE94_RGB on Lab values taken from XYZ with the D65 white,
        /// including the zero floor on ΔH² and the dependence on the first colour's chroma.
        /// </summary>
        public static float deltaE94(float X1, float Y1, float Z1, float X2, float Y2, float Z2, bool Textile = false)
        {
            float L, a, b;
            XYZ2Lab(X1, Y1, Z1, out L, out a, out b);
            float L0, a0, b0;
            XYZ2Lab(X2, Y2, Z2, out L0, out a0, out b0);
            float kL = 1.0f;
            float kc = 1.0f;
            float kh = 1.0f;
            if (Textile)
                kL = 2.0f;

            var da = a0 - a;
            var db = b0 - b;
            var C1 = (float)CaiDu(a, b);
            var C2 = (float)CaiDu(a0, b0);
            var dCab = C2 - C1;
            var dL = L0 - L;
            var dHab = (float)Math.Sqrt(Math.Max(0, da * da + db * db - dCab * dCab));
            float sL = 1f;
            var sC = 1.0f + 0.045f * C1;
            var sH = 1.0f + 0.015f * C1;
            var dLKLsl = dL / (kL * sL);
            var dCkCsc = dCab / (kc * sC);
            var dHkHsh = dHab / (kh * sH);
            return (float)Math.Sqrt(dLKLsl * dLKLsl + dCkCsc * dCkCsc + dHkHsh * dHkHsh);
        }

        /// <summary>
        /// deltaECMC色差公式
        /// </summary>
        /// <param name="R1"></param>
        /// <param name="G1"></param>
        /// <param name="B1"></param>
        /// <param name="R2"></param>
        /// <param name="G2"></param>
        /// <param name="B2"></param>
        /// <param name="Textile"></param>
        /// <returns></returns>
        public static float deltaECMC_RGB(float R1, float G1, float B1, float R2, float G2, float B2, bool Textile = false)
        {
            // Converts both colours like the other _RGB methods. sL, sC and sH all come from the
            // first colour, so the order of the arguments matters.
            float L1, a1, b1, L2, a2, b2;
            RGB2Lab(R1, G1, B1, out L1, out a1, out b1);
            RGB2Lab(R2, G2, B2, out L2, out a2, out b2);
            float kL = 1.0f;
            float kc = 1.0f;
            if (Textile)
                kL = 2.0f;
            var da = a2 - a1;
            var db = b2 - b1;
            var C1 = (float)CaiDu(a1, b1);
            var C2 = (float)CaiDu(a2, b2);
            var dCab = C2 - C1;
            var dL = L2 - L1;
            var dHab = (float)Math.Sqrt(Math.Max(0, da * da + db * db - dCab * dCab));
            // Below L1 = 16, sL is fixed at 0.511; at L1 = 50 the formula gives 2.04875 / 1.8825 ≈
            // 1.088.
            float sL = 0.511f;
            if (L1 >= 16)
                sL = 0.040975f * L1 / (1.0f + 0.01765f * L1);
            float sC = 0.0638f * C1 / (1.0f + 0.0131f * C1) + 0.638f;
            double h1 = HueAngle(a1, b1);
            // F is 0 at zero chroma and approaches 1 as chroma grows. For a neutral first colour
            // sH therefore equals sC and T drops out; with C1 = 0, sC is 0.638.
            float F = (float)Math.Sqrt(Math.Pow(C1, 4) / (Math.Pow(C1, 4) + 1900));
            // Both branches below overwrite this 0. For h1 = 0 the second branch gives 0.36 + 0.4
            // × cos 35° ≈ 0.688.
            float T = 0;
            // The hue range 164°..345° takes the 168° cosine term. h1 is in degrees from 0 to
            // under 360.
            if (h1 >= 164 && h1 <= 345)
                T = 0.56f + (float)(Math.Abs(0.2f * Math.Cos((h1 + 168) * Math.PI / 180)));
            else
                T = 0.36f + (float)(Math.Abs(0.4f * Math.Cos((h1 + 35) * Math.PI / 180)));
            float sH = (F * T + 1 - F) * sC;
            var dLlsL = dL / (kL * sL);
            var dCcsC = dCab / (kc * sC);
            var dHsH = dHab / sH;
            return (float)Math.Sqrt(dLlsL * dLlsL + dCcsC * dCcsC + dHsH * dHsH);
        }
        /// <summary>
        /// Same formula on Lab taken from XYZ with the D65 white; L is the first colour's lightness
        /// and feeds sL just as L1 does in deltaECMC_RGB.
        /// </summary>
        public static float deltaECMC(float X1, float Y1, float Z1, float X2, float Y2, float Z2, bool Textile = false)
        {
            float L, a, b;
            XYZ2Lab(X1, Y1, Z1, out L, out a, out b);
            float L0, a0, b0;
            XYZ2Lab(X2, Y2, Z2, out L0, out a0, out b0);
            float kL = 1.0f;
            float kc = 1.0f;
            if (Textile)
                kL = 2.0f;
            var da = a0 - a;
            var db = b0 - b;
            var C1 = (float)CaiDu(a, b);
            var C2 = (float)CaiDu(a0, b0);
            var dCab = C2 - C1;
            var dL = L0 - L;
            var dHab = (float)Math.Sqrt(Math.Max(0, da * da + db * db - dCab * dCab));
            float sL = 0.511f;
            if (L >= 16)
                sL = 0.040975f * L / (1.0f + 0.01765f * L);
            float sC = 0.0638f * C1 / (1.0f + 0.0131f * C1) + 0.638f;
            double h1 = HueAngle(a, b);
            float F = (float)Math.Sqrt(Math.Pow(C1, 4) / (Math.Pow(C1, 4) + 1900));
            float T = 0;
            if (h1 >= 164 && h1 <= 345)
                T = 0.56f + (float)(Math.Abs(0.2f * Math.Cos((h1 + 168) * Math.PI / 180)));
            else
                T = 0.36f + (float)(Math.Abs(0.4f * Math.Cos((h1 + 35) * Math.PI / 180)));
            float sH = (F * T + 1 - F) * sC;
            var dLlsL = dL / (kL * sL);
            var dCcsC = dCab / (kc * sC);
            var dHsH = dHab / sH;
            return (float)Math.Sqrt(dLlsL * dLlsL + dCcsC * dCcsC + dHsH * dHsH);
        }

        /// <summary>
        /// 手机厂商公式
        /// </summary>
        /// <param name="R1"></param>
        /// <param name="G1"></param>
        /// <param name="B1"></param>
        /// <param name="R2"></param>
        /// <param name="G2"></param>
        /// <param name="B2"></param>
        /// <returns></returns>
        public static float delta_RGB(float R1, float G1, float B1, float R2, float G2, float B2)
        {
            // Works on raw RGB with no conversion or clamping. Halving the red difference and
            // quartering the blue fold factors of 1/4 and 1/16 into the squared terms, and the red
            // and blue weights shift with the mean red rBar. Example: 255,0,0 against 0,0,0 gives
            // rBar = 127.5, dR = 127.5 and weight 2.498, for a result of about 201.5. Swapping the
            // colours gives the same value.
            var rBar = (R1 + R2) / 2;
            var dR = (R1 - R2) / 2;
            var dG = G1 - G2;
            var dB = (B1 - B2) / 4;
            return (float)Math.Sqrt((2 + rBar / 256) * dR * dR + 4 * dG * dG + (2 + (255 - rBar) / 256) * dB * dB);
        }

        /// <summary>
        /// deltaE00色差公式
        /// </summary>
        /// <param name="R1"></param>
        /// <param name="G1"></param>
        /// <param name="B1"></param>
        /// <param name="R2"></param>
        /// <param name="G2"></param>
        /// <param name="B2"></param>
        /// <returns></returns>
        public static float deltaE00_RGB(float R1, float G1, float B1, float R2, float G2, float B2)
        {
            // Both colours go through RGB2Lab with the default sRGB_D65 workspace and D65 white;
            // deltaE00's double result is narrowed to float.
            float L1, a1, b1, L2, a2, b2;
            RGB2Lab(R1, G1, B1, out L1, out a1, out b1);
            RGB2Lab(R2, G2, B2, out L2, out a2, out b2);
            return (float)deltaE00(L1, a1, b1, L2, a2, b2);
        }
        
        /// <summary>
        /// deltaE00色差公式
        /// </summary>
        public static double deltaE00(double L1, double a1, double b1, double L2, double a2, double b2)
        {
            double L, a, b;
            double L0, a0, b0;
            double T, g, CabP, CabP0, hbP, hbP0, dbp, dCp, dHp, dLp;
            double Kl, Kc, Kh;
            // The parameters are Lab values. The weights Kl, Kc and Kh are fixed at 1, and there
            // is no Textile option here.
            Kl = 1;
            Kc = 1;
            Kh = 1;
            double dhp, hbarP,LbarP,CbarP;
            
            // g depends on the mean of the two chromas: a mean of 0 gives g = 0.5, a mean of 25
            // gives 0.5 × (1 − √0.5) ≈ 0.146, and high chroma drives g toward 0. Only a is
            // stretched by 1 + g; L and b pass through.
            g = 0.5 * (1 - Math.Pow(Math.Pow((CaiDu(a1, b1) + CaiDu(a2, b2)) / 2, 7) /
                (Math.Pow((CaiDu(a1, b1) + CaiDu(a2, b2)) / 2, 7) + Math.Pow(25, 7)),0.5));
            L = L1;
            a = a1 * (1 + g);
            b = b1;
            L0 = L2;
            a0 = a2 * (1 + g);
            b0 = b2;
            // Chroma and hue are recomputed from the stretched a, so whenever a and g are non-zero
            // they differ from the plain CaiDu and HueAngle of the inputs.
            CabP = CaiDu(a, b);
            CabP0 = CaiDu(a0, b0);
            hbP = HueAngle(a, b);
            hbP0 = HueAngle(a0, b0);
        
            dLp = L0 - L;
            dCp = CabP0 - CabP;
            dhp = hbP0 - hbP;
        
            // When either chroma is near zero the hue difference is set to 0. Otherwise it is
            // wrapped into -180..180, e.g. 10 − 350 = −340 becomes 20.
            if (CabP * CabP0 < 0.00001)
                dhp = 0;
            else
            {
                if (dhp > 180)
                    dhp = dhp - 360;
                else if (dhp < -180)
                    dhp = dhp + 360;
            }
        
            // Computes ΔH′ = 2√(C1′C2′) · sin(Δh′/2); dividing by 360 halves the angle and
            // converts degrees to radians in one step.
            dHp = 2 * Math.Sin(Math.PI * dhp / 360) * Math.Pow((CabP * CabP0),0.5);
            
            LbarP = (L + L0) / 2;
            CbarP = (CabP + CabP0) / 2;
            // Mean hue: with near-zero chroma the sum of the hues is used. When the hues are more
            // than 180° apart, the mean moves by 180° onto the short arc, so 350 and 10 give 180 −
            // 180 = 0 instead of 180.
            hbarP = (hbP + hbP0) / 2;
            if (CabP * CabP0 < 0.00001)
                hbarP *= 2;
            else if ((Math.Abs(hbP - hbP0) > 180) && (hbP + hbP0 < 360))
                hbarP = hbarP + 180;
            else if ((Math.Abs(hbP - hbP0) > 180) && (hbP + hbP0 >= 360))
                hbarP = hbarP - 180;
        
            double Sl, Sc, Sh, RT;
            double hueWeight;
            // Sl is 1 at LbarP = 50 and grows as the mean lightness moves away from 50. Sc and Sh
            // grow with the mean chroma, and Sh is further scaled by hueWeight.
            Sl = 1 + 0.015 * Math.Pow(LbarP - 50, 2) / Math.Pow((20 + Math.Pow((LbarP - 50), 2)), 0.5);
            Sc = 1 + 0.045 * CbarP;
            hueWeight = 1 - 0.17 * Math.Cos((hbarP - 30) * Math.PI / 180) + 0.24 * Math.Cos(2 * hbarP * Math.PI / 180) + 0.32 * Math.Cos((3 * hbarP + 6) * Math.PI / 180) - 0.2 * Math.Cos((4 * hbarP - 63) * Math.PI / 180);
            Sh = 1 + 0.015 * CbarP * hueWeight;
           
            double CabP7;
            // RT rises from 0 toward 2 with the mean chroma. dbp is 30 at hbarP = 275 and falls
            // off on both sides, e.g. 30 × e^-1 ≈ 11.0 at 300. T then couples the chroma and hue
            // terms in the final sum.
            CabP7 = Math.Pow(CbarP, 7);
            RT = 2 * Math.Pow(CabP7 / (CabP7 + Math.Pow(25, 7)), 0.5);
            dbp = 30 * Math.Exp(-Math.Pow((hbarP - 275) / 25, 2));
            T = -Math.Sin(2 * dbp * Math.PI / 180) * RT;
            double dl, dc, dH;
            dl = dLp / (Kl * Sl);
            dc = dCp / (Kc * Sc);
            dH = dHp / (Kh * Sh);
        
            // Identical inputs give dl = dc = dH = 0 and a result of 0; a negative T × dc × dH
            // term pulls the total below the plain root-sum-of-squares.
            return Math.Pow((Math.Pow(dl, 2) + Math.Pow(dc, 2) + Math.Pow(dH, 2) + T * dc * dH), 0.5);
        }
        
        /// <summary>
        /// Chroma as √(a² + b²); a = 3, b = 4 gives 5.
        /// </summary>
        private static double CaiDu(double a, double b)
        {
            return (Math.Pow((a * a + b * b), 0.5));
        }
        
        /// <summary>
        /// Hue in degrees from 0 to under 360. Atan2 gives −180..180 and negatives get 360 added,
        /// so a = 0, b = −1 gives 270. When both |a| and |b| are under 1e-6 it returns 0 directly.
        /// </summary>
        private static double HueAngle(double a, double b)
        {
            if (Math.Abs(a) < 0.000001 && Math.Abs(b) < 0.000001)
                return 0;
            double hab;
            hab = Math.Atan2(b, a) / Math.PI * 180;
            if (hab < 0)
                hab += 360;
            return hab;
        }

        #endregion


        #region "计算相关色温"
        /// <summary>
        /// Evaluates the polynomial Σ R[i] · n^i in n = (x − 0.329) / (y − 0.187), with as many
        /// terms as R has. A y of 0.187 makes n infinite under double division, or NaN if x is also
        /// 0.329.
        /// </summary>
        private static double CCTSub(double x, double y, double[] R)
        {
            double o = 0;
            double n = (x - 0.329) / (y - 0.187);
            for (int i = 0; i < R.Length; i++)
                o = o + R[i] * Math.Pow(n, i);
            return o;
        }
        public static double CCT(CIExy xy)
        {
            // Starts with the nine-term set and refines by range. A first result of 2000 or more
            // is recomputed with the ten-term set, and if that exceeds 20000, with the
            // fourteen-term set; a first result below 2000 is returned as is. Example: x = 0.329
            // makes n = 0, so the first pass gives R1[0] = 9135.111 and the second gives R2[0] =
            // 5650.588, which is under 20000 and is returned.
            double[] R1 = { 9135.111, -16906.45, 12998.05, -2784.008, -954.8603, 217.3433, 82.91618, 3.354065, -5.733497 };
            double cct = CCTSub(xy.x, xy.y, R1);
            if (cct >= 2000)
            {
                double[] R2 = { 5650.588, -7115.189, 3704.157, 109.214, 344.5717, -3480.506, 1750.116, 3164.091, -983.3581, -1482.981 };
                cct = CCTSub(xy.x, xy.y, R2);
                if (cct > 20000)
                {
                    double[] R3 = { 10512.26, 15649.26, 35298.2, 5426.774, -8480.335, 4043.411, 3755.581, -3932.734, 898.0067, 1018.218, -283.934, 357.7918, -190.7016, -273.1307 };
                    cct = CCTSub(xy.x, xy.y, R3);
                }
            }
            return cct;
        }
        #endregion
    }
}
