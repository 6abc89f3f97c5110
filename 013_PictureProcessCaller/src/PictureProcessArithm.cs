/*
 * Wraps a native image-processing library for System.Drawing bitmaps and describes its operations
 * to a settings screen. Each static wrapper first checks the pixel format: 8-bit indexed gray,
 * 16-bit gray or 24-bit RGB, depending on the call. It then locks the bitmap's pixels with
 * LockBits, passes Scan0, width, stride and height to a matching extern in DllInterface, and
 * unlocks. Many wrappers change the bitmap in place; others build and return a new one. A false,
 * null or -1 result, together with the shared static LastError text, reports a rejected input.
 * ForSettingUI lists the operations by position, and the same position selects each one's
 * parameters and description.
 */
using SysaLix.MultiLanguage;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PictureProcessCaller
{
    /// <summary>
    /// Holds the wrappers, the settings-screen catalogue, the extern declarations and the merge
    /// modes. All wrappers are static except the raw-buffer getSubGray overload, so the class is
    /// mostly used without an instance.
    /// </summary>
    public class PictureProcessArithm
    {
        /// <summary>
        /// Resolved once, when the type is first used, from this assembly's simple name. Every
        /// LastError message and UI text below is looked up through it by key. The Chinese second
        /// argument is returned whenever the key is missing for the current language.
        /// </summary>
        private static LanguageManager languageManager = MultiLanguageManager.GetInstance(Assembly.GetExecutingAssembly().GetName().Name);


        /// <summary>
        /// Catalogue for a settings screen. ArithmsName, getParams and getDescribe are all indexed
        /// by the same integer position. Entry n of ArithmsName, case n of getParams and case n of
        /// getDescribe must therefore describe the same operation. Inserting or reordering an entry
        /// in one place means shifting all three.
        /// </summary>
        public class ForSettingUI
        {
            /// <summary>
            /// Builds a new 41-element array on every read and queries the language manager once
            /// per entry. Callers that read it repeatedly get distinct arrays and always see the
            /// current language.
            /// </summary>
            public static FunInfo[] ArithmsName
            {
                get
                {
                    // The array size must equal the number of entries assigned below. An
                    // unassigned slot would stay null, and writing past index 40 would throw
                    // IndexOutOfRangeException.
                    FunInfo[] info = new FunInfo[41];
                    // Name holds the fixed operation identifier. Describe holds the localised
                    // caption, looked up under the key "frmSetting." followed by that identifier.
                    info[0] = new FunInfo();
                    info[0].Name = "Gray2Mono";
                    info[0].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.Gray2Mono", "二值化");


                    info[1] = new FunInfo();
                    info[1].Name = "expand";
                    info[1].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.expand", "区域膨胀");

                    info[2] = new FunInfo();
                    info[2].Name = "erode";
                    info[2].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.erode", "区域腐蚀");

                    info[3] = new FunInfo();
                    info[3].Name = "AutoThreshold";
                    info[3].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.AutoThreshold", "二值化(自动阈值)");

                    info[4] = new FunInfo();
                    info[4].Name = "inverseGray";
                    info[4].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.inverseGray", "反相");

                    info[5] = new FunInfo();
                    info[5].Name = "DIB2Gray";
                    info[5].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.DIB2Gray", "彩图转灰度");

                    info[6] = new FunInfo();
                    info[6].Name = "fitHistogram";
                    info[6].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.fitHistogram", "直方图拉伸");

                    info[7] = new FunInfo();
                    info[7].Name = "AdjustGray";
                    info[7].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.AdjustGray", "灰度调节");

                    info[8] = new FunInfo();
                    info[8].Name = "findDetail";
                    info[8].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.findDetail", "细节侦测");

                    info[9] = new FunInfo();
                    info[9].Name = "filterDetail";
                    info[9].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.filterDetail", "细节过滤");

                    info[10] = new FunInfo();
                    info[10].Name = "filterArea";
                    info[10].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.filterArea", "过滤区域");

                    info[11] = new FunInfo();
                    info[11].Name = "getSubGray";
                    info[11].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.getSubGray", "截取子图");

                    info[12] = new FunInfo();
                    info[12].Name = "FastBlur";
                    info[12].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.FastBlur", "快速模糊");

                    info[13] = new FunInfo();
                    info[13].Name = "GaussianBlur";
                    info[13].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.GaussianBlur", "高斯模糊");

                    info[14] = new FunInfo();
                    info[14].Name = "flip";
                    info[14].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.flip", "图像翻转");

                    info[15] = new FunInfo();
                    info[15].Name = "adjustContrast";
                    info[15].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.adjustContrast", "调节对比度");

                    info[16] = new FunInfo();
                    info[16].Name = "MaxValue";
                    info[16].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MaxValue", "白色区域增长");

                    info[17] = new FunInfo();
                    info[17].Name = "MinValue";
                    info[17].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MinValue", "白色区域缩小");

                    info[18] = new FunInfo();
                    info[18].Name = "findBorder";
                    info[18].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.findBorder", "查找边界");

                    info[19] = new FunInfo();
                    info[19].Name = "correctBrightness";
                    info[19].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.correctBrightness", "暗角纠正");

                    info[20] = new FunInfo();
                    info[20].Name = "extractBorder";
                    info[20].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.extractBorder", "抽取边缘");

                    info[21] = new FunInfo();
                    info[21].Name = "NoiseIsolation";
                    info[21].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.NoiseIsolation", "去除白色/黑色区域");

                    info[22] = new FunInfo();
                    info[22].Name = "findThreadObjects";
                    info[22].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.findThreadObjects", "查找不连续线状物");

                    info[23] = new FunInfo();
                    info[23].Name = "ShadingCorrection";
                    info[23].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.ShadingCorrection", "浓淡补正");

                    info[24] = new FunInfo();
                    info[24].Name = "strengthBorder";
                    info[24].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.strengthBorder", "加强边缘");

                    info[25] = new FunInfo();
                    info[25].Name = "RemoveDarkOrBrightNoise";
                    info[25].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.RemoveDarkOrBrightNoise", "消除黑白噪点");

                    info[26] = new FunInfo();
                    info[26].Name = "Gamma";
                    info[26].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.Gamma", "Gamma纠正");

                    info[27] = new FunInfo();
                    info[27].Name = "expandKeepShape";
                    info[27].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.expandKeepShape", "区域保形膨胀");

                    info[28] = new FunInfo();
                    info[28].Name = "erodeKeepShape";
                    info[28].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.erodeKeepShape", "区域保形腐蚀");

                    info[29] = new FunInfo();
                    info[29].Name = "enlargeGray";
                    info[29].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.enlargeGray", "放大图片灰度");

                    info[30] = new FunInfo();
                    info[30].Name = "scale";
                    info[30].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.scale", "图像缩放");

                    info[31] = new FunInfo();
                    info[31].Name = "keepArea";
                    info[31].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.keepArea", "保留区域");

                    info[32] = new FunInfo();
                    info[32].Name = "denoiseXY";
                    info[32].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.denoiseXY", "X和Y方向去噪");

                    info[33] = new FunInfo();
                    info[33].Name = "adjustBrightnessLinear";
                    info[33].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.adjustBrightnessLinear", "线性调整图像明暗");

                    info[34] = new FunInfo();
                    info[34].Name = "smartBrightnessCorrect";
                    info[34].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.smartBrightnessCorrect", "渐变的区域的亮度均衡化");

                    info[35] = new FunInfo();
                    info[35].Name = "MaxMinGray";
                    info[35].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MaxMinGray", "最大最小值差异");

                    info[36] = new FunInfo();
                    info[36].Name = "TopHistogramGray";
                    info[36].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.TopHistogramGray", "平移直方图，调节亮度置顶");

                    info[37] = new FunInfo();
                    info[37].Name = "BottomHistogramGray";
                    info[37].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.BottomHistogramGray", "平移直方图，调节亮度置底");

                    info[38] = new FunInfo();
                    info[38].Name = "Bigamma";
                    info[38].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.Gamma", "双向Gamma纠正");

                    info[39] = new FunInfo();
                    info[39].Name = "adjustContrastExt";
                    info[39].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.adjustContrastExt", "在指定亮度范围内调节对比度");

                    info[40] = new FunInfo();
                    info[40].Name = "correctBrightnessLinear";
                    info[40].Describe = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.correctBrightnessLinear", "对输入的8位灰度图进行亮度均衡");

                    // The index of each entry is the position to pass to getParams and
                    // getDescribe.
                    return info;
                }


            }
            /// <summary>
            /// One catalogue row. Both strings start empty rather than null, so UI code can bind to
            /// them before they are set.
            /// </summary>
            public class FunInfo
            {
                public string Name = "";
                public string Describe = "";
                public FunInfo()
                { }
            }


			/// <summary>
			/// Describes one editable parameter. In every case of getParams exactly one of IsFloat,
			/// IsInt or IsBool is set, and only the Default field of the same kind is filled. A UI
			/// should read the default that matches the flag and treat the other defaults as
			/// meaningless.
			/// </summary>
			public class ParamInfo
			{
				/// <summary>
				/// Type flags. All start false, so an entry that a case never touches would show no
				/// kind at all.
				/// </summary>
				public bool IsFloat = false;
				public bool IsInt = false;
				public bool IsBool = false;
				/// <summary>
				/// Defaults for the three kinds. They are used only together with the matching Is
				/// flag.
				/// </summary>
				public bool DefaultBool = false;
				public float DefaultFloat = 0;
				public int DefaultInt = 0;
				/// <summary>
				/// Label shown to the user. Where it carries a bracketed range such as "(0 To
				/// 255)", that range is text only; nothing in this class enforces it.
				/// </summary>
				public string Name = "";
				public ParamInfo() { }
			}
			/// <summary>
			/// Returns the editable parameters for the operation at nArithmPos. Positions without a
			/// case here (for example 3 and 4, or anything out of range) get an empty array, so
			/// callers must handle a zero-length result. The range text inside each Name is shown
			/// to the user and is not enforced here.
			/// </summary>
			public static ParamInfo[] getParams(int nArithmPos)
			{
				// Starts as a zero-length array, so any position without a case, and any negative
				// or too-large position, returns an empty list instead of null.
				ParamInfo[] Info = new ParamInfo[0];

				switch (nArithmPos)
				{
					// Parameters of Gray2Mono, in argument order: start threshold, end threshold
					// and inverse flag. The defaults 128 and 255 select the upper half of the gray
					// range.
					case 0:
						{
							Info = new ParamInfo[3];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();
							Info[2] = new ParamInfo();

							Info[0].IsInt = true;
							Info[0].Name = "StartThresh(0 To 255)";
							Info[0].DefaultInt = 128;

							Info[1].IsInt = true;
							Info[1].Name = "EndThresh(0 To 255)";
							Info[1].DefaultInt = 255;

							Info[2].IsBool = true;
							Info[2].Name = "Inverse";
							Info[2].DefaultBool = false;

							break;
						}
					// The two parameters for expand, listed in the same order as the arguments of
					// the expand wrapper. Its sibling case 2 follows the same layout for erode.
					case 1:
						{
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "ExpandTimes(>0)";
							Info[0].DefaultInt = 1;

							Info[1] = new ParamInfo();
							Info[1].IsBool = true;
							Info[1].Name = "IsNeighbour8";
							Info[1].DefaultBool = false;
							break;
						}
					case 2:
						{
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "ErodeTimes(>0)";
							Info[0].DefaultInt = 1;

							Info[1] = new ParamInfo();
							Info[1].IsBool = true;
							Info[1].Name = "IsNeighbour8";
							Info[1].DefaultBool = false;
							break;
						}
					// One int that DIB2Gray(ref Bitmap, int) forwards to the native side as nType.
					// The label text maps 0 to 3 onto gray, R, G and B.
					case 5:
						{
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "Type(0:Gray 1:R 2:G 3:B)";
							Info[0].DefaultInt = 0;

							break;
						}
					// Two float cut fractions for fitHistogram. The default 0.005 would be half a
					// percent on a 0-to-1 scale.
					case 6:
						{
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();

							Info[0].IsFloat = true;
							Info[0].Name = "BlackCut(0 To 1)";
							Info[0].DefaultFloat = 0.005f;

							Info[1].IsFloat = true;
							Info[1].Name = "WhiteCut(0 To 1)";
							Info[1].DefaultFloat = 0.005f;
							break;
						}
					// Offset handed to AdjustGray. The default is 1, not 0, so applying the
					// default does change the image.
					case 7:
						{
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "AddBrightNess(-255 To 255)";
							Info[0].DefaultInt = 1;
							break;
						}
					case 8:
						{
							// Six parameters in the argument order of findDetail after the bitmap:
							// width, horizontal, vertical, border cut, bright and dark. Case 9
							// reuses the first four for filterDetail.
							Info = new ParamInfo[6];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();
							Info[2] = new ParamInfo();
							Info[3] = new ParamInfo();
							Info[4] = new ParamInfo();
							Info[5] = new ParamInfo();

							Info[0].IsInt = true;
							Info[0].Name = "MaxDetailWidth(>0)";
							Info[0].DefaultInt = 3;

							Info[1].IsBool = true;
							Info[1].Name = "Horizontal";
							Info[1].DefaultBool = true;

							Info[2].IsBool = true;
							Info[2].Name = "Vertical";
							Info[2].DefaultBool = false;

							Info[3].IsBool = true;
							Info[3].Name = "BorderCut";
							Info[3].DefaultBool = true;

							Info[4].IsBool = true;
							Info[4].Name = "Bright";
							Info[4].DefaultBool = true;

							Info[5].IsBool = true;
							Info[5].Name = "Dark";
							Info[5].DefaultBool = true;



							break;
						}
					case 9:
						{
							Info = new ParamInfo[4];
							Info[0] = new ParamInfo();

							Info[1] = new ParamInfo();
							Info[2] = new ParamInfo();
							Info[3] = new ParamInfo();


							Info[0].IsInt = true;
							Info[0].Name = "MaxDetailWidth(>0)";
							Info[0].DefaultInt = 3;

							Info[1].IsBool = true;
							Info[1].Name = "Horizontal";
							Info[1].DefaultBool = true;

							Info[2].IsBool = true;
							Info[2].Name = "Vertical";
							Info[2].DefaultBool = false;

							Info[3].IsBool = true;
							Info[3].Name = "BorderCut";
							Info[3].DefaultBool = true;
							break;
						}
					case 10:
						{
							// MinArea, MaxArea and WhiteArea, in the argument order of filterArea.
							// Case 31 has the same layout for keepArea but a far larger default
							// MaxArea.
							Info = new ParamInfo[3];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();
							Info[2] = new ParamInfo();

							Info[0].IsInt = true;
							Info[0].Name = "MinArea(>0)";
							Info[0].DefaultInt = 1;

							Info[1].IsInt = true;
							Info[1].Name = "MaxArea(>0)";
							Info[1].DefaultInt = 10;

							Info[2].IsBool = true;
							Info[2].Name = "WhiteArea(>0)";
							Info[2].DefaultBool = true;
							break;
						}
					case 11:
						{
							// Sub-image extraction takes no typed parameters here. Its description
							// says the region of interest is drawn on the image, so the rectangle
							// comes from elsewhere.
							Info = new ParamInfo[0];
							break;
						}
					case 12:
						{
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsFloat = true;
							Info[0].Name = "Rasius(>0)";
							Info[0].DefaultFloat = 1;
							break;
						}
					case 13:
						{
							// Sigma plus the flag that GaussianBlur uses to pick
							// GaussianBlurFastDll over GaussianBlurDll. The label notes that
							// acceleration has no effect below sigma 1.
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();

							Info[0].IsFloat = true;
							Info[0].Name = "Sigma(0.01 To 5)";
							Info[0].DefaultFloat = 1;

							Info[1].IsBool = true;
							Info[1].Name = "Acceleration or not (invalid if Sigma is less than 1)";
							Info[1].DefaultBool = false;
							break;
						}
					case 14:
						{
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[0].IsBool = true;
							Info[0].Name = "Flip vertically";
							Info[0].DefaultBool = true;

							Info[1] = new ParamInfo();
							Info[1].IsBool = true;
							Info[1].Name = "Flip horizontally";
							Info[1].DefaultBool = false;

							break;
						}
					case 15:
						{
							// Ratio and offset for the first adjustContrast overload. The label
							// range 0.05 to 50 matches the clamp that the wrapper itself applies.
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();
							Info[0].IsFloat = true;
							Info[0].Name = "Ratio(0.05 To 50)";
							Info[0].DefaultFloat = 1;

							Info[1].IsInt = true;
							Info[1].Name = "GrayOffset";
							Info[1].DefaultInt = 0;
							break;
						}
					case 16:
						{
							// The repeat count for MaxValueGray; case 17 has the same layout for
							// MinValueGray. The 0-to-50 label matches the wrappers: 0 or less
							// returns without any change, and anything above 50 is cut to 50.
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "Times(0 To 50)";
							Info[0].DefaultInt = 1;
							break;
						}
					case 17:
						{
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "Times(0 To 50)";
							Info[0].DefaultInt = 1;
							break;
						}
					case 18:
						{
							// Selector passed to findBorderGray as nOperator. The label lists four
							// operators numbered 0 to 3.
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "Operator(0:Simple 1:Sobal 2:Roberts 3:Prewitt";
							Info[0].DefaultInt = 0;
							break;
						}
					case 19:
						{
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsFloat = true;
							Info[0].Name = "DarkenRatio(0 - 1.0)";
							Info[0].DefaultFloat = 0;
							break;
						}
					case 20:
						{
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();

							Info[0].IsBool = true;
							Info[0].Name = "Her Border";
							Info[0].DefaultBool = true;

							Info[1].IsBool = true;
							Info[1].Name = "Ver Border";
							Info[1].DefaultBool = true;
							break;
						}
					case 21:
						{
							// Count and RemoveBlack flag for NoiseIsolation. Case 25 has the same
							// layout for RemoveDarkOrBrightNoise.
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();

							Info[0].IsInt = true;
							Info[0].Name = "Times(Max inner radius)";
							Info[0].DefaultInt = 1;

							Info[1].IsBool = true;
							Info[1].Name = "RemoveBlack";
							Info[1].DefaultBool = false;
							break;
						}
					case 22:
						{
							// Three parameters, in the argument order of findThreadObjects:
							// minimum contrast, maximum gap and scale factor.
							Info = new ParamInfo[3];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();
							Info[2] = new ParamInfo();

							Info[0].IsInt = true;
							Info[0].Name = "MinContrast";
							Info[0].DefaultInt = 10;

							Info[1].IsInt = true;
							Info[1].Name = "MaxThreadGap(5 - 20)";
							Info[1].DefaultInt = 5;

							Info[2].IsFloat = true;
							Info[2].Name = "Scale(0.1 - 1)";
							Info[2].DefaultFloat = 0.5f;
							break;
						}
					case 23:
						{
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "Radius(>0)";
							Info[0].DefaultInt = 5;
							break;
						}
					case 24:
						{
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsFloat = true;
							Info[0].Name = "Ratio(>0)";
							Info[0].DefaultFloat = 1;
							break;
						}
					case 25:
						{
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();

							Info[0].IsInt = true;
							Info[0].Name = "Times(Max inner radius)";
							Info[0].DefaultInt = 1;

							Info[1].IsBool = true;
							Info[1].Name = "RemoveBlack";
							Info[1].DefaultBool = false;
							break;
						}
					case 26:
						{
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsFloat = true;
							Info[0].Name = "Gamma(0.1 To 10)";
							Info[0].DefaultFloat = 1.0f;
							break;
						}
					case 27:
						{
							// Repeat count and acceleration for expandKeepShape. Case 28 has the
							// same layout for erodeKeepShape; 0.5 matches the value suggested in
							// the comments on those wrappers.
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "ExpandTimes(>0)";
							Info[0].DefaultInt = 1;

							Info[1] = new ParamInfo();
							Info[1].IsFloat = true;
							Info[1].Name = "Acceleration(0-1)";
							Info[1].DefaultFloat = 0.5f;
							break;
						}
					case 28:
						{
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "ErodeTimes(>0)";
							Info[0].DefaultInt = 1;
							Info[1] = new ParamInfo();
							Info[1].IsFloat = true;
							Info[1].Name = "Acceleration(0-1)";
							Info[1].DefaultFloat = 0.5f;
							break;
						}
					case 29:
						{
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "Radius(>0)";
							Info[0].DefaultInt = 5;

							Info[1] = new ParamInfo();
							Info[1].IsFloat = true;
							Info[1].Name = "Ratio(> 0)";
							Info[1].DefaultFloat = 3;
							break;
						}
					case 30:
						{
							// Horizontal and vertical factors for scale, which multiplies the
							// source width and height by them. The default 1 and 1 keeps the size.
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[0].IsFloat = true;
							Info[0].Name = "ScaleW(>0)";
							Info[0].DefaultFloat = 1;
							Info[1] = new ParamInfo();
							Info[1].IsFloat = true;
							Info[1].Name = "ScaleH(>0)";
							Info[1].DefaultFloat = 1;
							break;
						}
					case 31:
						{
							// The large default MaxArea lets keepArea keep almost every region
							// unless the user narrows the range.
							Info = new ParamInfo[3];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();
							Info[2] = new ParamInfo();

							Info[0].IsInt = true;
							Info[0].Name = "MinArea(>0)";
							Info[0].DefaultInt = 1;

							Info[1].IsInt = true;
							Info[1].Name = "MaxArea(>0)";
							Info[1].DefaultInt = 1000000;

							Info[2].IsBool = true;
							Info[2].Name = "WhiteArea(>0)";
							Info[2].DefaultBool = true;
							break;
						}
					case 32:
						{
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();

							Info[0].IsBool = true;
							Info[0].Name = "KeepBright(>0)";
							Info[0].DefaultBool = true;

							Info[1].IsInt = true;
							Info[1].Name = "Radius(>0)";
							Info[1].DefaultInt = 5;
							break;
						}
					case 33:
						{
							// The four corner offsets, in the order adjustBrightnessLinear takes
							// them: left top, right top, left bottom, right bottom. All default to
							// 0.
							Info = new ParamInfo[4];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();
							Info[2] = new ParamInfo();
							Info[3] = new ParamInfo();



							Info[0].IsInt = true;
							Info[0].Name = "GrayOffsetLeftTop";
							Info[0].DefaultInt = 0;

							Info[1].IsInt = true;
							Info[1].Name = "GrayOffsetRightTop";
							Info[1].DefaultInt = 0;

							Info[2].IsInt = true;
							Info[2].Name = "GrayOffsetLeftBtm";
							Info[2].DefaultInt = 0;

							Info[3].IsInt = true;
							Info[3].Name = "GrayOffsetRightBtm";
							Info[3].DefaultInt = 0;
							break;
						}
					case 34:
						{
							// Listed as nErr, nAcc, nReplaceType. smartBrightnessCorrect takes
							// them as nReplaceType, nErr, nAcc, so a caller that maps this list by
							// position must reorder them.
							Info = new ParamInfo[3];
							Info[0] = new ParamInfo();
							Info[1] = new ParamInfo();
							Info[2] = new ParamInfo();


							Info[0].IsInt = true;
							Info[0].Name = "nErr(Gradient tolerance)";
							Info[0].DefaultInt = 3;

							Info[1].IsInt = true;
							Info[1].Name = "nAcc(Accelerate,0-5)";
							Info[1].DefaultInt = 0;


							Info[2].IsInt = true;
							Info[2].Name = "nReplaceType(0:average,1:max,-1:min)";
							Info[2].DefaultInt = 0;
							break;


						}
					case 35:
						{
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "nRadius(Filtering radius)";
							Info[0].DefaultInt = 3;

							Info[1] = new ParamInfo();
							Info[1].IsInt = true;
							Info[1].Name = "nAcc(Acceleration level)";
							Info[1].DefaultInt = 1;
							break;
						}
					case 36:
						{
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsFloat = true;
							Info[0].Name = "WhiteCut(0-1)";
							Info[0].DefaultFloat = 0.01f;
							break;
						}
					case 37:
						{
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsFloat = true;
							Info[0].Name = "BlackCut(0-1)";
							Info[0].DefaultFloat = 0.01f;
							break;
						}
					case 38:
						{
							Info = new ParamInfo[1];
							Info[0] = new ParamInfo();
							Info[0].IsFloat = true;
							Info[0].Name = "Bigamma(0.1 To 10)";
							Info[0].DefaultFloat = 1.0f;
							break;
						}
					case 39:
						{
							Info = new ParamInfo[3];
							Info[0] = new ParamInfo();

							Info[1] = new ParamInfo();
							Info[2] = new ParamInfo();

							Info[0].IsFloat = true;
							Info[0].Name = "Ratio(0.05 To 50)";
							Info[0].DefaultFloat = 1;


							Info[1].IsInt = true;
							Info[1].Name = "StartBrightness";
							Info[1].DefaultInt = 0;


							Info[2].IsInt = true;
							Info[2].Name = "EndBrightness";
							Info[2].DefaultInt = 255;
							break;
						}
					case 40:
						{
							// Threshold and flag for correctBrightnessLinear, in the order of its
							// arguments.
							Info = new ParamInfo[2];
							Info[0] = new ParamInfo();
							Info[0].IsInt = true;
							Info[0].Name = "Thresh";
							Info[0].DefaultInt = 0;

							Info[1] = new ParamInfo();
							Info[1].IsBool = true;
							Info[1].Name = "White";
							Info[1].DefaultBool = true;
							break;
						}
				}
				// The caller owns the returned array; every call builds fresh ParamInfo objects.
				return Info;
			}

			/// <summary>
			/// Returns the localised long description for a catalogue position. Every position from
			/// 0 to 40 has a case; any other value gives an empty string.
			/// </summary>
			public static string getDescribe(int nArithmPos)
			{
				// Stays empty when no case matches, so callers can test for an empty string
				// instead of null.
				string str = "";

				switch (nArithmPos)
				{
					case 0:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgGray2Mono", "8位灰度图转二值图");
							break;
						}
					case 1:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.Msgexpand", "对二值图中白色区域进行膨胀");
							break;
						}
					case 2:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.Msgerode", "对二值图中白色区域进行腐蚀");
							break;
						}
					case 3:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgAutoThreshold", "使用自动阈值对8位灰度图进行二值化");
							break;
						}
					case 4:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsginverseGray", "对8位灰度图进行反相");
							break;
						}
					case 5:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgDIB2Gray", "将24位彩图转8位灰度");
							break;
						}
					case 6:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgfitHistogram", "对8位灰度图进行直方图拉伸");
							break;
						}
					case 7:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgAdjustGray", "对8位灰度图的灰度进行整体变亮或变暗");
							break;
						}
					case 8:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgfindDetail", "查找细节（背景转变为黑色，细节越亮表示细节越明显）");
							break;
						}
					case 9:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgfilterDetail", "细节过滤（将细节抹去）");
							break;
						}
					case 10:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgfilterArea", "过滤二值区域，删除尺寸在指定范围内的区域");
							break;
						}
					case 11:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsggetSubGray", "截取子图（8位原始灰度图片或24位彩图），ROI可直接在图像中绘制");
							break;
						}
					case 12:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgFastBlur", "对8位灰度图进行快速模糊");
							break;
						}
					case 13:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgGaussianBlur", "对8位灰度图进行高斯模糊");
							break;
						}
					case 14:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.Msgflip", "对8位灰度图进行图像翻转");
							break;
						}
					case 15:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgadjustContrast", "调节8位灰度图的对比度");
							break;
						}
					case 16:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgMaxValue", "增长8位灰度图中的亮色区域");
							break;
						}
					case 17:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgMinValue", "缩小8位灰度图中的亮色区域");
							break;
						}
					case 18:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgfindBorder", "查找8位灰度图中的边界");
							break;
						}
					case 19:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgcorrectBrightness", "对8位灰度图进行暗角纠正");
							break;
						}
					case 20:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgextractBorder", "对8位灰度图进行边缘抽取，非边缘处为背景，灰度为128，向x方向或y方向边缘变暗时，明暗度小于128，变亮时大于128");
							break;
						}
					case 21:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgNoiseIsolation", "去除8位灰度图中 白色/黑色 区域");
							break;
						}
					case 22:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgfindThreadObjects", "查找8位灰度图中不连续线状物");
							break;
						}
					case 23:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgShadingCorrection", "对8位灰度图进行浓淡补正");
							break;
						}
					case 24:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgstrengthBorder", "对8位灰度图进行边缘加强");
							break;
						}
					case 25:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgRemoveDarkOrBrightNoise", "消除8位灰度图中的黑白噪点");
							break;
						}
					case 26:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgGamma", "对8位灰度图进行Gamma纠正");
							break;
						}
					case 27:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgexpandKeepShape", "对二值图中白色区域进行保形膨胀");
							break;
						}
					case 28:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgerodeKeepShape", "对二值图中白色区域进行保形腐蚀");
							break;
						}
					case 29:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgenlargeGray", "放大8位灰度图中的灰度");
							break;
						}
					case 30:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.Msgscale", "图像缩放（8位原始灰度图片或24位彩图）");
							break;
						}
					case 31:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgkeepArea", "保留二值区域，保留尺寸在指定范围内的区域");
							break;
						}
					case 32:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgdenoiseXY", "X和Y方向去噪，保留指定类型区域（明区或暗区）");
							break;
						}
					case 33:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgadjustBrightnessLinear", "对8位灰度图像进行线性明暗调整");
							break;
						}
					case 34:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgsmartBrightnessCorrect", "对8位灰度图像进行亮度均衡化，对明暗渐变的区域进行明暗度自动均衡");
							break;
						}
					case 35:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgMaxMinGray", "对8位灰度图像进行最大最小值差异滤波");
							break;
						}
					case 36:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgTopHistogramGray", "对8位灰度图像进行直方图平移，调节亮度置顶");
							break;
						}
					case 37:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgBottomHistogramGray", "对8位灰度图像进行直方图平移，调节亮度置底");
							break;
						}
					case 38:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgBigamma", "对8位灰度图进行双向Gamma纠正");
							break;
						}
					case 39:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgadjustContrastExt", "在指定亮度范围内调节8位灰度图的对比度");
							break;
						}
					case 40:
						{
							str = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgcorrectBrightnessLinear", "对输入的8位灰度图进行亮度均衡");
							break;
						}

				}
				// Message keys are "frmSetting.Msg" followed by the operation name.
				return str;
			}

			/// <summary>
			/// Public parameterless constructor. All members used above are static, so an instance
			/// is not needed to call them.
			/// </summary>
			public ForSettingUI() { }
		}


		/// <summary>
		/// Shared by every wrapper and every thread. It is written only on a rejected input and
		/// never cleared on success, so it is meaningful only right after a call that returned
		/// false, null or -1, or after a void wrapper that the caller knows failed.
		/// </summary>
		public static string LastError
		{
			get;

			set;
		}
		/// <summary>
		/// In-place filter on an 8-bit gray image. It forwards bKeepBright and nRadius unchanged
		/// and returns false only when the format check fails.
		/// </summary>
		public static bool MiddleValueXYOr(Bitmap pcGray, bool bKeepBright, int nRadius)
		{
			// Alias of the caller's bitmap. The native call below writes straight into its pixels.
			Bitmap localGray = pcGray;
			if (localGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			// Locks the whole image for reading and writing in its own format. Scan0 is then a
			// pointer to the first row, and Stride is the padded byte length of one row.
			BitmapData pScanGray = localGray.LockBits(new Rectangle(0, 0, localGray.Width, localGray.Height), ImageLockMode.ReadWrite, localGray.PixelFormat);
			// The stride is passed separately from the width because 8-bit rows are padded to a
			// multiple of four bytes. For example, width 101 gives stride 104.
			PictureProcessArithm.DllInterface.MiddleValueXYOrDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, bKeepBright, nRadius);
			// Unlocking writes the native changes back and releases the lock. A bitmap left locked
			// would fail the next LockBits call.
			localGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Same in-place pattern as MiddleValueXYOr, with bX forwarded as the direction flag of the
		/// native filter.
		/// </summary>
		public static bool MiddleValue(Bitmap pcGray, bool bX, int nRadius)
		{
			Bitmap localGray = pcGray;
			if (localGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = localGray.LockBits(new Rectangle(0, 0, localGray.Width, localGray.Height), ImageLockMode.ReadWrite, localGray.PixelFormat);
			PictureProcessArithm.DllInterface.MiddleValueDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, bX, nRadius);
			localGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Builds a new 8-bit gray bitmap from a 24-bit RGB one and leaves the source intact. It
		/// returns null and sets LastError for any other source format. The caller owns, and must
		/// dispose, the result.
		/// </summary>
		public static Bitmap DIB2Gray(Bitmap pcBmp)
		{
			if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage24", "图片非24位彩图.");
				return null;
			}
			// The destination has the source's size. Its default palette is not a gray ramp, so it
			// is rebuilt below.
			Bitmap pcGray = new Bitmap(pcBmp.Width, pcBmp.Height, PixelFormat.Format8bppIndexed);
			BitmapData pScanDIB = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			// Only the gray stride is passed. The native side gets the 24-bit source pointer with
			// no stride of its own.
			PictureProcessArithm.DllInterface.DIB2GrayDll(pScanDIB.Scan0, pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height);
			pcGray.UnlockBits(pScanGray);
			pcBmp.UnlockBits(pScanDIB);
			// Palette returns a copy, so the entries are edited on that copy and assigned back.
			// Setting index i to RGB (i,i,i) makes pixel byte value v display as gray level v; 256
			// entries cover 0 to 255.
			ColorPalette pPale = pcGray.Palette;
			for (int i = 0; i < pPale.Entries.Length; i++)
			{
				pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
			}
			pcGray.Palette = pPale;
			return pcGray;
		}
		/// <summary>
		/// Replaces the caller's 24-bit bitmap with an 8-bit one built by the native DIB2GrayExt,
		/// which receives nType. The original object is disposed, and the ref variable then points
		/// to the new gray bitmap.
		/// </summary>
		public static bool DIB2Gray(ref Bitmap pcBmp, int nType)
		{
			if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage24", "图片非24位彩图.");
				return false;
			}
			Bitmap pcGray = new Bitmap(pcBmp.Width, pcBmp.Height, PixelFormat.Format8bppIndexed);
			BitmapData pScanDIB = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.DIB2GrayExtDll(pScanDIB.Scan0, pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nType);
			pcGray.UnlockBits(pScanGray);
			pcBmp.UnlockBits(pScanDIB);
			// The source is disposed before the reference is swapped. Any other variable that
			// still holds the old bitmap now holds a disposed object.
			pcBmp.Dispose();
			if (pcGray != null)
			{
				ColorPalette pPale = pcGray.Palette;
				for (int i = 0; i < pPale.Entries.Length; i++)
				{
					pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
				}
				pcGray.Palette = pPale;
			}
			// From here on the caller's variable refers to the new 8-bit image.
			pcBmp = pcGray;
			return true;
		}
		/// <summary>
		/// Expands an 8-bit gray bitmap into a new 24-bit RGB bitmap of the same size and leaves
		/// the source unchanged. Any other input format returns null and sets LastError.
		/// </summary>
		public static Bitmap Gray2DIB(Bitmap pcGray)
		{
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return null;
			}
			Bitmap pcDIB = new Bitmap(pcGray.Width, pcGray.Height, PixelFormat.Format24bppRgb);
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			BitmapData pScanDIB = pcDIB.LockBits(new Rectangle(0, 0, pcDIB.Width, pcDIB.Height), ImageLockMode.ReadWrite, pcDIB.PixelFormat);
			// This extern takes width and height before the gray stride, unlike most calls here,
			// which pass width, stride, height. No 24-bit stride is passed.
			PictureProcessArithm.DllInterface.Gray2DIBDll(pScanGray.Scan0, pScanDIB.Scan0, pcGray.Width, pcGray.Height, pScanGray.Stride);
			pcDIB.UnlockBits(pScanDIB);
			pcGray.UnlockBits(pScanGray);
			return pcDIB;
		}
		/// <summary>
		/// Copies one colour channel of a 24-bit bitmap into a new 8-bit bitmap with a gray
		/// palette. The two sibling methods below do the same through the G and B externs.
		/// </summary>
		public static Bitmap DIBGetRChannel(Bitmap pcBmp)
		{
			if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage24", "图片非24位彩图.");
				return null;
			}
			Bitmap pcGray = new Bitmap(pcBmp.Width, pcBmp.Height, PixelFormat.Format8bppIndexed);
			// Here the palette is set before the pixels are locked. DIB2Gray sets it after
			// unlocking; the result is the same gray ramp either way.
			ColorPalette pPale = pcGray.Palette;
			for (int i = 0; i < pPale.Entries.Length; i++)
			{
				pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
			}
			pcGray.Palette = pPale;
			BitmapData pScanBmp = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.DIBGetRChannelDll(pScanBmp.Scan0, pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height);
			pcGray.UnlockBits(pScanGray);
			pcBmp.UnlockBits(pScanBmp);
			return pcGray;
		}
		public static Bitmap DIBGetGChannel(Bitmap pcBmp)
		{
			if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage24", "图片非24位彩图.");
				return null;
			}
			Bitmap pcGray = new Bitmap(pcBmp.Width, pcBmp.Height, PixelFormat.Format8bppIndexed);
			ColorPalette pPale = pcGray.Palette;
			for (int i = 0; i < pPale.Entries.Length; i++)
			{
				pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
			}
			pcGray.Palette = pPale;
			BitmapData pScanBmp = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.DIBGetGChannelDll(pScanBmp.Scan0, pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height);
			pcGray.UnlockBits(pScanGray);
			pcBmp.UnlockBits(pScanBmp);
			return pcGray;
		}
		public static Bitmap DIBGetBChannel(Bitmap pcBmp)
		{
			if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage24", "图片非24位彩图.");
				return null;
			}
			Bitmap pcGray = new Bitmap(pcBmp.Width, pcBmp.Height, PixelFormat.Format8bppIndexed);
			ColorPalette pPale = pcGray.Palette;
			for (int i = 0; i < pPale.Entries.Length; i++)
			{
				pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
			}
			pcGray.Palette = pPale;
			BitmapData pScanBmp = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.DIBGetBChannelDll(pScanBmp.Scan0, pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height);
			pcGray.UnlockBits(pScanGray);
			pcBmp.UnlockBits(pScanBmp);
			return pcGray;
		}

		/// <summary>
		/// Shifts the pixels of an 8-bit image in place by nOffX and nOffY. How uncovered pixels
		/// are filled is left to the native side.
		/// </summary>
		public static bool moveGray(Bitmap pcBmp, int nOffX, int nOffY)
		{
			Bitmap localGray = pcBmp;
			if (localGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = localGray.LockBits(new Rectangle(0, 0, localGray.Width, localGray.Height), ImageLockMode.ReadWrite, localGray.PixelFormat);
			PictureProcessArithm.DllInterface.moveGrayDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nOffX, nOffY);
			localGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Resizes an 8-bit gray or 24-bit RGB image into a new bitmap of the same format, sized by
		/// multiplying each side by its factor. Other formats return null and set LastError. The
		/// source is only read.
		/// </summary>
		public static Bitmap scale(Bitmap pcBmpSrc, float fScaleW, float fScaleH)
		{
			if (pcBmpSrc.PixelFormat != PixelFormat.Format8bppIndexed && pcBmpSrc.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage824", "图片非8位灰度图片或24位彩色图片.");
				return null;
			}
			// The product is truncated toward zero. For example, width 101 and factor 0.5 give 50.
			// A factor that truncates a side to 0 makes the Bitmap constructor throw.
			int nWidthDst = (int)(pcBmpSrc.Width * fScaleW);
			int nHeightDst = (int)(pcBmpSrc.Height * fScaleH);
			Bitmap pcBmpDst = new Bitmap(nWidthDst, nHeightDst, pcBmpSrc.PixelFormat);
			// Only indexed destinations have a palette. The 24-bit result keeps its default.
			if (pcBmpDst.PixelFormat == PixelFormat.Format8bppIndexed)
			{
				ColorPalette pPale = pcBmpDst.Palette;
				for (int i = 0; i < pPale.Entries.Length; i++)
				{
					pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
				}
				pcBmpDst.Palette = pPale;
			}
			BitmapData pScanSrc = pcBmpSrc.LockBits(new Rectangle(0, 0, pcBmpSrc.Width, pcBmpSrc.Height), ImageLockMode.ReadWrite, pcBmpSrc.PixelFormat);
			BitmapData pScanDst = pcBmpDst.LockBits(new Rectangle(0, 0, pcBmpDst.Width, pcBmpDst.Height), ImageLockMode.ReadWrite, pcBmpDst.PixelFormat);
			// The 8-bit path passes both strides. The 24-bit path passes no stride at all, so for
			// that path the row layout is left to the native side.
			if (pcBmpSrc.PixelFormat == PixelFormat.Format8bppIndexed)
			{
				PictureProcessArithm.DllInterface.scaleGrayDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height);
			}
			else
			{
				PictureProcessArithm.DllInterface.scaleDIBDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Height, pScanDst.Scan0, pScanDst.Width, pScanDst.Height);
			}
			pcBmpSrc.UnlockBits(pScanSrc);
			pcBmpDst.UnlockBits(pScanDst);
			return pcBmpDst;
		}
		/// <summary>
		/// Shrinks an 8-bit image by a power of two into a new bitmap. Deg 1 halves each side, Deg
		/// 2 quarters it, and so on.
		/// </summary>
		public static Bitmap scaleGraySmallDeg(Bitmap Gray, int Deg)
		{
			if (Gray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return null;
			}
			// A Deg below 1 means no reduction. A clone is returned instead of the input, so the
			// caller always gets a separate Bitmap object to dispose.
			if (Deg < 1)
			{
				return (Bitmap)Gray.Clone();
			}
			// Each side is shifted right by Deg. Width 1000 with Deg 2 becomes 250, and width 3
			// with Deg 2 becomes 0.
			int nWidthDst = Gray.Width >> Deg;
			int nHeightDst = Gray.Height >> Deg;
			// A side that shifted to 0 is raised to 1, so tiny images still give a 1-pixel result
			// and never an invalid Bitmap size.
			if (nWidthDst < 1)
			{
				nWidthDst = 1;
			}
			if (nHeightDst < 1)
			{
				nHeightDst = 1;
			}
			Bitmap GrayDst = new Bitmap(nWidthDst, nHeightDst, PixelFormat.Format8bppIndexed);
			ColorPalette pPale = GrayDst.Palette;
			for (int i = 0; i < pPale.Entries.Length; i++)
			{
				pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
			}
			GrayDst.Palette = pPale;
			BitmapData pScanSrc = Gray.LockBits(new Rectangle(0, 0, Gray.Width, Gray.Height), ImageLockMode.ReadWrite, Gray.PixelFormat);
			BitmapData pScanDst = GrayDst.LockBits(new Rectangle(0, 0, GrayDst.Width, GrayDst.Height), ImageLockMode.ReadWrite, GrayDst.PixelFormat);
			// The destination buffer comes first and the source second in this extern, the reverse
			// of scaleGrayDll.
			PictureProcessArithm.DllInterface.scaleSmallDegDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, Deg);
			Gray.UnlockBits(pScanSrc);
			GrayDst.UnlockBits(pScanDst);
			return GrayDst;
		}
		/// <summary>
		/// Enlarges an 8-bit image by a power of two: width 100 with Deg 2 becomes 400. Deg is not
		/// checked, so Deg 0 gives a same-size copy made through the native call.
		/// </summary>
		public static Bitmap scaleGrayLargeDeg(Bitmap Gray, int Deg)
		{
			if (Gray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return null;
			}
			int nWidthDst = Gray.Width << Deg;
			int nHeightDst = Gray.Height << Deg;
			Bitmap GrayDst = new Bitmap(nWidthDst, nHeightDst, PixelFormat.Format8bppIndexed);
			ColorPalette pPale = GrayDst.Palette;
			for (int i = 0; i < pPale.Entries.Length; i++)
			{
				pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
			}
			GrayDst.Palette = pPale;
			BitmapData pScanSrc = Gray.LockBits(new Rectangle(0, 0, Gray.Width, Gray.Height), ImageLockMode.ReadWrite, Gray.PixelFormat);
			BitmapData pScanDst = GrayDst.LockBits(new Rectangle(0, 0, GrayDst.Width, GrayDst.Height), ImageLockMode.ReadWrite, GrayDst.PixelFormat);
			PictureProcessArithm.DllInterface.scaleLargeDegDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, Deg);
			Gray.UnlockBits(pScanSrc);
			GrayDst.UnlockBits(pScanDst);
			return GrayDst;
		}
		/// <summary>
		/// Writes a reduced copy of GraySrc into an existing GrayDst, placed at StartDst. Nothing
		/// is allocated or returned; a wrong format only sets LastError and returns.
		/// </summary>
		public static void scaleGraySmallDegExt(Bitmap GrayDst, Point StartDst, Bitmap GraySrc, int Deg)
		{
			if (GrayDst.PixelFormat != PixelFormat.Format8bppIndexed || GraySrc.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return;
			}
			BitmapData pScanDst = GrayDst.LockBits(new Rectangle(0, 0, GrayDst.Width, GrayDst.Height), ImageLockMode.ReadWrite, GrayDst.PixelFormat);
			BitmapData pScanSrc = GraySrc.LockBits(new Rectangle(0, 0, GraySrc.Width, GraySrc.Height), ImageLockMode.ReadWrite, GraySrc.PixelFormat);
			// The destination's full size and the start point are both passed, so the native side
			// can place the reduced source at that offset inside it.
			PictureProcessArithm.DllInterface.scaleSmallDegExtDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, StartDst.X, StartDst.Y, pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, Deg);
			GraySrc.UnlockBits(pScanSrc);
			GrayDst.UnlockBits(pScanDst);
		}
		/// <summary>
		/// Same as the method above but enlarges the source by Deg before writing it into GrayDst
		/// at StartDst.
		/// </summary>
		public static void scaleGrayLargeDegExt(Bitmap GrayDst, Point StartDst, Bitmap GraySrc, int Deg)
		{
			if (GrayDst.PixelFormat != PixelFormat.Format8bppIndexed || GraySrc.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return;
			}
			BitmapData pScanDst = GrayDst.LockBits(new Rectangle(0, 0, GrayDst.Width, GrayDst.Height), ImageLockMode.ReadWrite, GrayDst.PixelFormat);
			BitmapData pScanSrc = GraySrc.LockBits(new Rectangle(0, 0, GraySrc.Width, GraySrc.Height), ImageLockMode.ReadWrite, GraySrc.PixelFormat);
			PictureProcessArithm.DllInterface.scaleLargeDegExtDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, StartDst.X, StartDst.Y, pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, Deg);
			GraySrc.UnlockBits(pScanSrc);
			GrayDst.UnlockBits(pScanDst);
		}
		/// <summary>
		/// In-place call on an 8-bit image that forwards nRadius and fRatio unchanged. The settings
		/// defaults are radius 5 and ratio 3.
		/// </summary>
		public static bool enlargeGray(Bitmap pcBmp, int nRadius, float fRatio)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.enlargeGrayDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nRadius, fRatio);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Combines pcBmpSrc into pcBmpDst in place. Only the source format is checked, and both
		/// bitmaps must have the same width and height; failures only set LastError because the
		/// method returns nothing.
		/// </summary>
		public static void overlay(Bitmap pcBmpDst, Bitmap pcBmpSrc)
		{
			if (pcBmpSrc.PixelFormat != PixelFormat.Format8bppIndexed && pcBmpSrc.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage824", "图片非8位灰度图片或24位彩色图片.");
				return;
			}
			// Equal sizes are required because a single width and height, taken from the source,
			// are passed for both buffers.
			if (pcBmpDst.Width != pcBmpSrc.Width || pcBmpDst.Height != pcBmpSrc.Height)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImageSize", "两图像尺寸必须相同.");
				return;
			}
			BitmapData pScanSrc = pcBmpSrc.LockBits(new Rectangle(0, 0, pcBmpSrc.Width, pcBmpSrc.Height), ImageLockMode.ReadWrite, pcBmpSrc.PixelFormat);
			BitmapData pScanDst = pcBmpDst.LockBits(new Rectangle(0, 0, pcBmpDst.Width, pcBmpDst.Height), ImageLockMode.ReadWrite, pcBmpDst.PixelFormat);
			// Separate strides are passed, so the two rows may have different byte lengths, as
			// they would for an 8-bit and a 24-bit image.
			PictureProcessArithm.DllInterface.overlayDll(pScanDst.Scan0, pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Height, pScanDst.Stride, pScanSrc.Stride);
			pcBmpSrc.UnlockBits(pScanSrc);
			pcBmpDst.UnlockBits(pScanDst);
		}

		/// <summary>
		/// Thresholds an 8-bit image in place. Both thresholds and the inverse flag go to the
		/// native side unchanged, and nothing here checks that they lie in 0 to 255 or in order.
		/// </summary>
		public static bool Gray2Mono(Bitmap pcBmp, int nStartThresh, int nEndThresh, bool bInverse)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.Gray2MonoDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nStartThresh, nEndThresh, bInverse);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Grows the regions of a two-level image that is stored as 8-bit gray, repeating nTimes.
		/// bNeighbour8 is passed as a one-byte bool. erode below takes the same arguments.
		/// </summary>
		public static bool expand(Bitmap pcBmp, int nTimes, bool bNeighbour8)
		{
			Bitmap pcMono = pcBmp;
			if (pcMono.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanMono = pcMono.LockBits(new Rectangle(0, 0, pcMono.Width, pcMono.Height), ImageLockMode.ReadWrite, pcMono.PixelFormat);
			PictureProcessArithm.DllInterface.expandDll(pScanMono.Scan0, pScanMono.Width, pScanMono.Stride, pScanMono.Height, nTimes, bNeighbour8);
			pcMono.UnlockBits(pScanMono);
			return true;
		}
		public static bool erode(Bitmap pcBmp, int nTimes, bool bNeighbour8)
		{
			Bitmap pcMono = pcBmp;
			if (pcMono.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanMono = pcMono.LockBits(new Rectangle(0, 0, pcMono.Width, pcMono.Height), ImageLockMode.ReadWrite, pcMono.PixelFormat);
			PictureProcessArithm.DllInterface.erodeDll(pScanMono.Scan0, pScanMono.Width, pScanMono.Stride, pScanMono.Height, nTimes, bNeighbour8);
			pcMono.UnlockBits(pScanMono);
			return true;
		}
		//区域保形膨胀（二值图），<返回值> 返回处理结果
		//<参数1> pcBmp: 输入和输出的二值图，不要在二值化区域上绘制
		//<参数2> nTimes：膨胀次数
		//<参数3> fAcc：加速度（0 - 1）值越高耗时越小，但当膨胀次数达到一定阈值时，区域形状将变得不再保持原有形状，建议值0.5
		public static bool expandKeepShape(Bitmap pcBmp, int nTimes, float fAcc)
		{
			// The native call gets fAcc exactly as given. The 0-to-1 range in the comments above
			// is not enforced.
			Bitmap pcMono = pcBmp;
			if (pcMono.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanMono = pcMono.LockBits(new Rectangle(0, 0, pcMono.Width, pcMono.Height), ImageLockMode.ReadWrite, pcMono.PixelFormat);
			PictureProcessArithm.DllInterface.expandKeepShapeDll(pScanMono.Scan0, pScanMono.Width, pScanMono.Stride, pScanMono.Height, nTimes, fAcc);
			pcMono.UnlockBits(pScanMono);
			return true;
		}
		//区域保形腐蚀（二值图），<返回值> 返回处理结果
		//<参数1> pcBmp: 输入和输出的二值图，不要在二值化区域上绘制
		//<参数2> nTimes：腐蚀次数
		//<参数3> fAcc：加速度（0 - 1）值越高耗时越小，但当腐蚀次数达到一定阈值时，区域形状将变得不再保持原有形状，建议值0.5
		public static bool erodeKeepShape(Bitmap pcBmp, int nTimes, float fAcc)
		{
			Bitmap pcMono = pcBmp;
			if (pcMono.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanMono = pcMono.LockBits(new Rectangle(0, 0, pcMono.Width, pcMono.Height), ImageLockMode.ReadWrite, pcMono.PixelFormat);
			PictureProcessArithm.DllInterface.erodeKeepShapeDll(pScanMono.Scan0, pScanMono.Width, pScanMono.Stride, pScanMono.Height, nTimes, fAcc);
			pcMono.UnlockBits(pScanMono);
			return true;
		}
		/// <summary>
		/// Thresholds an 8-bit image in place with a threshold that the native side chooses. It
		/// takes no parameters, which is why the catalogue has no case 3.
		/// </summary>
		public static bool AutoThreshold(Bitmap pcBmp)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.AutoThresholdDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Inverts an 8-bit image in place. It takes no parameters, so the catalogue has no case 4.
		/// </summary>
		public static bool inverseGray(Bitmap pcBmp)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.inverseGrayDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Applies a gamma value to an 8-bit image in place. The catalogue suggests 0.1 to 10 with
		/// 1 as default, but any float is forwarded.
		/// </summary>
		public static bool Gamma(Bitmap pcBmp, float fGamma)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.GammaDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, fGamma);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Same pattern as Gamma but through the native Bigamma entry.
		/// </summary>
		public static bool Bigamma(Bitmap pcBmp, float fGamma)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.BigammaDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, fGamma);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Stretches the gray range of an 8-bit image in place, passing the black and white cut
		/// fractions unchanged.
		/// </summary>
		public static bool fitHistogram(Bitmap pcBmp, float fBlackCut, float fWhiteCut)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.fitHistogramDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, fBlackCut, fWhiteCut);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Adds a signed offset to an 8-bit image in place. PreserveIntensity reuses the same
		/// extern with an offset it computes itself.
		/// </summary>
		public static bool AdjustGray(Bitmap pcBmp, int nAddBrightNess)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.AdjustGrayDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nAddBrightNess);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// The 24-bit counterpart of AdjustGray, with separate offsets for R, G and B. No stride
		/// reaches the native side, only width and height.
		/// </summary>
		public static bool AdjustDIB(Bitmap pcBmp, int nAddBrightNessR, int nAddBrightNessG, int nAddBrightNessB)
		{
			Bitmap pcDIB = pcBmp;
			if (pcDIB.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage24", "图片非24位图片.");
				return false;
			}
			BitmapData pScanDIB = pcDIB.LockBits(new Rectangle(0, 0, pcDIB.Width, pcDIB.Height), ImageLockMode.ReadWrite, pcDIB.PixelFormat);
			PictureProcessArithm.DllInterface.AdjustDIBDll(pScanDIB.Scan0, pScanDIB.Width, pScanDIB.Height, nAddBrightNessR, nAddBrightNessG, nAddBrightNessB);
			pcDIB.UnlockBits(pScanDIB);
			return true;
		}
		/// <summary>
		/// In-place detail search on an 8-bit image. The five flags are marshalled as one-byte
		/// bools, in the order of the catalogue's case 8 list.
		/// </summary>
		public static bool findDetail(Bitmap pcBmp, int nMaxDetailWidth, bool bHer, bool bVer, bool bBorderCut, bool bBrightDetail, bool bDarkDetail)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.findDetailDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nMaxDetailWidth, bHer, bVer, bBorderCut, bBrightDetail, bDarkDetail);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Like findDetail without the bright and dark flags, matching catalogue case 9.
		/// </summary>
		public static bool filterDetail(Bitmap pcBmp, int nMaxDetailWidth, bool bHer, bool bVer, bool bBorderCut)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.filterDetailDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nMaxDetailWidth, bHer, bVer, bBorderCut);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Removes regions of a two-level 8-bit image whose size falls within MinArea to MaxArea.
		/// WhiteArea selects which side counts as a region. keepArea below takes the same arguments
		/// and keeps those regions instead.
		/// </summary>
		public static bool filterArea(Bitmap gray8, int MinArea, int MaxArea, bool WhiteArea)
		{
			Bitmap pcMono = gray8;
			if (pcMono.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanMono = pcMono.LockBits(new Rectangle(0, 0, pcMono.Width, pcMono.Height), ImageLockMode.ReadWrite, pcMono.PixelFormat);
			PictureProcessArithm.DllInterface.filterAreaDll(pScanMono.Scan0, pScanMono.Width, pScanMono.Stride, pScanMono.Height, MinArea, MaxArea, WhiteArea);
			// gray8 and pcMono are the same object, so unlocking through either name releases the
			// lock taken above.
			gray8.UnlockBits(pScanMono);
			return true;
		}
		public static bool keepArea(Bitmap gray8, int MinArea, int MaxArea, bool WhiteArea)
		{
			Bitmap pcMono = gray8;
			if (pcMono.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanMono = pcMono.LockBits(new Rectangle(0, 0, pcMono.Width, pcMono.Height), ImageLockMode.ReadWrite, pcMono.PixelFormat);
			PictureProcessArithm.DllInterface.keepAreaDll(pScanMono.Scan0, pScanMono.Width, pScanMono.Stride, pScanMono.Height, MinArea, MaxArea, WhiteArea);
			gray8.UnlockBits(pScanMono);
			return true;
		}
		/// <summary>
		/// Replaces the caller's 8-bit or 24-bit bitmap with a nSubWidth by nSubHeight crop
		/// starting at nStartX, nStartY, in the same format. On success the original is disposed.
		/// </summary>
		public static bool getSub(ref Bitmap pcBmp, int nSubWidth, int nSubHeight, int nStartX, int nStartY)
		{
			if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed && pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage824", "图片非8位灰度图片或24位彩图.");
				return false;
			}
			// A zero or negative size is rejected here, before any allocation, so the Bitmap
			// constructor never sees an invalid size.
			if (nSubWidth < 1 || nSubHeight < 1)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImageSmall", "子图太小，无法获取.");
				return false;
			}
			// The crop keeps the source format. The start point is not checked against the source
			// bounds in this method.
			Bitmap pcBmpSub = new Bitmap(nSubWidth, nSubHeight, pcBmp.PixelFormat);
			if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
			{
				ColorPalette pPale = pcBmpSub.Palette;
				for (int i = 0; i < pPale.Entries.Length; i++)
				{
					pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
				}
				pcBmpSub.Palette = pPale;
			}
			BitmapData pScanSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
			BitmapData pScanDst = pcBmpSub.LockBits(new Rectangle(0, 0, pcBmpSub.Width, pcBmpSub.Height), ImageLockMode.ReadWrite, pcBmpSub.PixelFormat);
			if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
			{
				PictureProcessArithm.DllInterface.getSubGrayDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nStartX, nStartY);
			}
			else
			{
				PictureProcessArithm.DllInterface.getSubDIBDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Height, pScanDst.Scan0, pScanDst.Width, pScanDst.Height, nStartX, nStartY);
			}
			pcBmp.UnlockBits(pScanSrc);
			pcBmpSub.UnlockBits(pScanDst);
			// Disposing the source before swapping the reference frees its memory right away.
			// Other references to it become unusable.
			pcBmp.Dispose();
			pcBmp = pcBmpSub;
			return true;
		}
		/// <summary>
		/// Replaces the caller's bitmap with a crop of the given size, centred at nCenX, nCenY and
		/// turned by fAngle, in the same 8-bit or 24-bit format. On success the original is
		/// disposed.
		/// </summary>
		public static bool getSubExt(ref Bitmap pcBmp, int nSubWidth, int nSubHeight, int nCenX, int nCenY, float fAngle)
		{
			if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed && pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage824", "图片非8位灰度图片或24位彩图.");
				return false;
			}
			// Clears the two low bits, rounding the width down to a multiple of four. 103 becomes
			// 100, while 3 becomes 0 and is then rejected by the size check below.
			nSubWidth = nSubWidth>>2<<2;//4字节对齐
			if (nSubWidth < 1 || nSubHeight < 1)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImageSmall", "子图太小，无法获取.");
				return false;
			}
			Bitmap pcBmpSub = new Bitmap(nSubWidth, nSubHeight, pcBmp.PixelFormat);
			if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
			{
				ColorPalette pPale = pcBmpSub.Palette;
				for (int i = 0; i < pPale.Entries.Length; i++)
				{
					pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
				}
				pcBmpSub.Palette = pPale;
			}
			BitmapData pScanSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
			BitmapData pScanDst = pcBmpSub.LockBits(new Rectangle(0, 0, pcBmpSub.Width, pcBmpSub.Height), ImageLockMode.ReadWrite, pcBmpSub.PixelFormat);
			if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
			{
				PictureProcessArithm.DllInterface.getSubGrayExtDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nCenX, nCenY, fAngle);
			}
			else
			{
				PictureProcessArithm.DllInterface.getSubDIBExtDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Height, pScanDst.Scan0, pScanDst.Width, pScanDst.Height, nCenX, nCenY, fAngle);
			}
			pcBmp.UnlockBits(pScanSrc);
			pcBmpSub.UnlockBits(pScanDst);
			pcBmp.Dispose();
			pcBmp = pcBmpSub;
			return true;
		}
		/// <summary>
		/// Same crop as the ref overload, but the source stays alive and the new bitmap is
		/// returned. The caller disposes both.
		/// </summary>
		public static Bitmap getSub(Bitmap pcBmp, int nSubWidth, int nSubHeight, int nStartX, int nStartY)
		{
			if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed && pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage824", "图片非8位灰度图片或24位彩图.");
				return null;
			}
			if (nSubWidth < 1 || nSubHeight < 1)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImageSmall", "子图太小，无法获取.");
				return null;
			}
			Bitmap pcBmpSub = new Bitmap(nSubWidth, nSubHeight, pcBmp.PixelFormat);
			if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
			{
				ColorPalette pPale = pcBmpSub.Palette;
				for (int i = 0; i < pPale.Entries.Length; i++)
				{
					pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
				}
				pcBmpSub.Palette = pPale;
			}
			BitmapData pScanSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
			BitmapData pScanDst = pcBmpSub.LockBits(new Rectangle(0, 0, pcBmpSub.Width, pcBmpSub.Height), ImageLockMode.ReadWrite, pcBmpSub.PixelFormat);
			if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
			{
				PictureProcessArithm.DllInterface.getSubGrayDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nStartX, nStartY);
			}
			else
			{
				PictureProcessArithm.DllInterface.getSubDIBDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Height, pScanDst.Scan0, pScanDst.Width, pScanDst.Height, nStartX, nStartY);
			}
			pcBmp.UnlockBits(pScanSrc);
			pcBmpSub.UnlockBits(pScanDst);
			return pcBmpSub;
		}
		/// <summary>
		/// Non-ref form of getSubExt: the width is rounded down to a multiple of four in the same
		/// way, the source is left intact and the rotated crop is returned, or null when rejected.
		/// </summary>
		public static Bitmap getSubExt(Bitmap pcBmp, int nSubWidth, int nSubHeight, int nCenX, int nCenY, float fAngle)
		{
			if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed && pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage824", "图片非8位灰度图片或24位彩图.");
				return null;
			}
			nSubWidth = nSubWidth>>2<<2;//4字节对齐
			if (nSubWidth < 1 || nSubHeight < 1)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImageSmall", "子图太小，无法获取.");
				return null;
			}
			Bitmap pcBmpSub = new Bitmap(nSubWidth, nSubHeight, pcBmp.PixelFormat);
			if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
			{
				ColorPalette pPale = pcBmpSub.Palette;
				for (int i = 0; i < pPale.Entries.Length; i++)
				{
					pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
				}
				pcBmpSub.Palette = pPale;
			}
			BitmapData pScanSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
			BitmapData pScanDst = pcBmpSub.LockBits(new Rectangle(0, 0, pcBmpSub.Width, pcBmpSub.Height), ImageLockMode.ReadWrite, pcBmpSub.PixelFormat);
			if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
			{
				PictureProcessArithm.DllInterface.getSubGrayExtDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nCenX, nCenY, fAngle);
			}
			else
			{
				PictureProcessArithm.DllInterface.getSubDIBExtDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Height, pScanDst.Scan0, pScanDst.Width, pScanDst.Height, nCenX, nCenY, fAngle);
			}
			pcBmp.UnlockBits(pScanSrc);
			pcBmpSub.UnlockBits(pScanDst);
			return pcBmpSub;
		}
		/// <summary>
		/// Writes pcBmpSub into pcBmp at nStartX, nStartY. The two bitmaps must share a format,
		/// either 8-bit gray or 24-bit RGB; the sub-image is only read.
		/// </summary>
		public static bool setSub(Bitmap pcBmp, Bitmap pcBmpSub, int nStartX, int nStartY)
		{
			if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed && pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage824", "图片非8位灰度图片或24位彩图.");
				return false;
			}
			// Matching formats are needed because one extern handles both buffers with a single
			// pixel size.
			if (pcBmp.PixelFormat != pcBmpSub.PixelFormat)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImagePixel", "目标图片和子图像素格式不同.");
				return false;
			}
			BitmapData pScanSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
			BitmapData pScanSub = pcBmpSub.LockBits(new Rectangle(0, 0, pcBmpSub.Width, pcBmpSub.Height), ImageLockMode.ReadWrite, pcBmpSub.PixelFormat);
			// The 24-bit path passes no strides; the 8-bit path passes both.
			if (pcBmp.PixelFormat == PixelFormat.Format24bppRgb)
			{
				PictureProcessArithm.DllInterface.setSubDIBDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Height, pScanSub.Scan0, pScanSub.Width, pScanSub.Height, nStartX, nStartY);
			}
			else
			{
				PictureProcessArithm.DllInterface.setSubGrayDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, pScanSub.Scan0, pScanSub.Width, pScanSub.Stride, pScanSub.Height, nStartX, nStartY);
			}
			pcBmp.UnlockBits(pScanSrc);
			pcBmpSub.UnlockBits(pScanSub);
			return true;
		}
		/// <summary>
		/// In-place blur of an 8-bit image with an integer radius.
		/// </summary>
		public static bool FastBlur(Bitmap pcBmp, int nRadius)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.FastBlurDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nRadius);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// In-place Gaussian blur of an 8-bit image. bFast only chooses between two native entries
		/// that take the same arguments.
		/// </summary>
		public static bool GaussianBlur(Bitmap pcBmp, float fSigma, bool bFast)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			// The same locked buffer and sigma go to either entry, so switching bFast changes only
			// the native routine that runs.
			if (bFast)
			{
				PictureProcessArithm.DllInterface.GaussianBlurFastDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, fSigma);
			}
			else
			{
				PictureProcessArithm.DllInterface.GaussianBlurDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, fSigma);
			}
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Scales contrast around a gray offset in place. The ratio is first clamped to 0.05 to 50.
		/// </summary>
		public static bool adjustContrast(Bitmap pcBmp, float fRatio, int nGrayOffset)
		{
			// Clamping example: 0.01 becomes 0.05, and 80 becomes 50.
			if (fRatio < 0.05)
			{
				fRatio = 0.05f;
			}
			if (fRatio > 50)
			{
				fRatio = 50;
			}
			// A ratio within 0.01 of 1 (after clamping), such as 1.005, returns true at once. This
			// happens before the format check, so in that case even a non-8-bit bitmap gives true.
			if (Math.Abs(fRatio - 1) < 0.01)
			{
				return true;
			}
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.adjustContrastDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, fRatio, nGrayOffset);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		//指定亮度范围内调整对比度，适用于不均匀亮度的图像
		//<参数1> pcBmp：待处理的8位灰度图像
		//<参数2> fRatio：增益系数 0.05 - 50
		//<参数3> nStartBrightness：起始亮度
		//<参数4> nEndBrightness：结束的亮度
		//亮度调整范围为 [nStartBrightness,nEndBrightness] 范围外的亮度将自动调整为nStartBrightness或nEndBrightness。
		public static bool adjustContrast(Bitmap pcBmp, float fRatio, int nStartBrightness, int nEndBrightness)
		{
			// Same clamp and near-1 shortcut as the overload above. After that, the start and end
			// brightness are passed through unchanged.
			if (fRatio < 0.05)
			{
				fRatio = 0.05f;
			}
			if (fRatio > 50)
			{
				fRatio = 50;
			}
			if (Math.Abs(fRatio - 1) < 0.01)
			{
				return true;
			}
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.adjustContrastExtDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, fRatio, nStartBrightness, nEndBrightness);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Runs the native max filter nTimes on an 8-bit image in place. The count checks come
		/// before the format check.
		/// </summary>
		public static bool MaxValueGray(Bitmap pcBmp, int nTimes)
		{
			// A count of 0 or less means no work and gives true, whatever the pixel format.
			if (nTimes <= 0)
			{
				return true;
			}
			// Counts above 50 are cut to 50, so 70 runs as 50. The value goes to the extern slot
			// named nRatio.
			if (nTimes > 50)
			{
				nTimes = 50;
			}
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.MaxValueGrayDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nTimes);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// MaxValueGray with the extra bHer flag forwarded as a one-byte bool. It applies the same
		/// 0-or-less and above-50 count rules.
		/// </summary>
		public static bool MaxValueGrayExt(Bitmap pcBmp, int nTimes, bool bHer)
		{
			if (nTimes <= 0)
			{
				return true;
			}
			if (nTimes > 50)
			{
				nTimes = 50;
			}
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.MaxValueGrayExtDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nTimes, bHer);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// The min-filter counterpart of MaxValueGray, with the same count handling.
		/// </summary>
		public static bool MinValueGray(Bitmap pcBmp, int nTimes)
		{
			if (nTimes <= 0)
			{
				return true;
			}
			if (nTimes > 50)
			{
				nTimes = 50;
			}
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.MinValueGrayDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nTimes);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// The min-filter counterpart of MaxValueGrayExt, with the same count handling and bHer
		/// flag.
		/// </summary>
		public static bool MinValueGrayExt(Bitmap pcBmp, int nTimes, bool bHer)
		{
			if (nTimes <= 0)
			{
				return true;
			}
			if (nTimes > 50)
			{
				nTimes = 50;
			}
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.MinValueGrayExtDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nTimes, bHer);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// In-place border search on an 8-bit image. nOperator is forwarded unchanged; the
		/// catalogue labels 0 to 3.
		/// </summary>
		public static bool findBorderGray(Bitmap pcBmp, int nOperator)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.findBorderGrayDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nOperator);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Flips an 8-bit image in place. Each of the two flags is sent as a one-byte bool.
		/// </summary>
		public static bool flip(Bitmap pcBmp, bool bHer, bool bVer)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.flipDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, bHer, bVer);
			pcGray.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// Collects points found by the native side in an 8-bit image and replaces pcPoints with
		/// them. At most nMaxPointNum points come back, 999 by default. The image is locked
		/// ReadWrite but nothing here writes to it.
		/// </summary>
		public static bool getSmallPoints(Bitmap pcBmp, int nPointWidth, int nThreshold, ref PointF[] pcPoints, int nMaxPointNum = 999)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			int nPoint = 0;
			// Each point takes two floats, x then y, so the default buffer holds 1998 floats.
			float[] fXY = new float[nMaxPointNum * 2];
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			// Pointer code, so the project must allow unsafe compilation.
			unsafe
			{
				// fixed pins the array, so the garbage collector cannot move it while native code
				// writes into it through the raw pointer.
				fixed (float* xy = &fXY[0])
				{
					nPoint = PictureProcessArithm.DllInterface.getSmallPointsDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nPointWidth, nThreshold, new IntPtr(xy), nMaxPointNum * 2);
				}
			}
			pcGray.UnlockBits(pScanGray);
			// The extern's return value is taken as the number of points written. Pair i is read
			// from positions 2i and 2i+1; with a return of 3 the points come from floats 0 to 5.
			pcPoints = new PointF[nPoint];
			for (int i = 0; i < nPoint; i++)
			{
				pcPoints[i].X = fXY[i * 2];
				pcPoints[i].Y = fXY[i * 2 + 1];
			}
			return true;
		}
		/// <summary>
		/// Returns the mean gray level of an 8-bit image as computed by the native side.
		/// </summary>
		public static float getAverage(Bitmap pcBmp)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				// -1 signals a wrong format, since a mean of 8-bit values cannot be negative.
				return -1;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			float fAverage = PictureProcessArithm.DllInterface.getAverageDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pcGray.Height);
			pcGray.UnlockBits(pScanGray);
			return fAverage;
		}
		/// <summary>
		/// In-place call that forwards fDarkenRatio. It returns nothing, so a rejected format shows
		/// only in LastError.
		/// </summary>
		public static void correctBrightness(Bitmap pcBmp, float fDarkenRatio)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.correctBrightnessDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pcGray.Height, fDarkenRatio);
			pcGray.UnlockBits(pScanGray);
		}
		/// <summary>
		/// Corrects an 8-bit image in place against a white-board reference image of the same size
		/// and format. Failures only set LastError.
		/// </summary>
		public static void correctBrightnessWithWhiteBoard(Bitmap pcBmp, Bitmap pcWhiteBoard)
		{
			Bitmap pcGray = pcBmp;
			if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed || pcWhiteBoard.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return;
			}
			if (pcGray.Width != pcWhiteBoard.Width || pcGray.Height != pcWhiteBoard.Height)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImageSize", "两图像尺寸必须相同.");
				return;
			}
			BitmapData pScanGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			// The white board is locked with the image's rectangle and format. The checks above
			// make both equal to the white board's own.
			BitmapData pScanWhite = pcWhiteBoard.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			PictureProcessArithm.DllInterface.correctBrightnessWithWhiteBoardDll(pScanGray.Scan0, pScanWhite.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height);
			pcGray.UnlockBits(pScanGray);
			pcWhiteBoard.UnlockBits(pScanWhite);
		}
		/// <summary>
		/// Forwards nDir and nTimes to the native call on an 8-bit image in place; erodeBorder
		/// below takes the same arguments.
		/// </summary>
		public static bool expandBorder(Bitmap pcMono, int nDir, int nTimes)
		{
			Bitmap pcDst = pcMono;
			if (pcDst.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanDst = pcMono.LockBits(new Rectangle(0, 0, pcMono.Width, pcMono.Height), ImageLockMode.ReadWrite, pcMono.PixelFormat);
			PictureProcessArithm.DllInterface.expandBorderDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nDir, nTimes);
			pcMono.UnlockBits(pScanDst);
			return true;
		}
		public static bool erodeBorder(Bitmap pcMono, int nDir, int nTimes)
		{
			Bitmap pcDst = pcMono;
			if (pcDst.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanDst = pcMono.LockBits(new Rectangle(0, 0, pcMono.Width, pcMono.Height), ImageLockMode.ReadWrite, pcMono.PixelFormat);
			PictureProcessArithm.DllInterface.erodeBorderDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nDir, nTimes);
			pcMono.UnlockBits(pScanDst);
			return true;
		}
		/// <summary>
		/// In-place border extraction on an 8-bit image with separate horizontal and vertical
		/// flags.
		/// </summary>
		public static bool extractBorder(Bitmap pcGray, bool bHer, bool bVer)
		{
			Bitmap pcDst = pcGray;
			if (pcDst.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanDst = pcDst.LockBits(new Rectangle(0, 0, pcDst.Width, pcDst.Height), ImageLockMode.ReadWrite, pcDst.PixelFormat);
			PictureProcessArithm.DllInterface.extractBorderDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, bHer, bVer);
			pcDst.UnlockBits(pScanDst);
			return true;
		}
		/// <summary>
		/// Clears small regions of an 8-bit image in place by running the max and min filters in
		/// sequence, with one lock held around both passes.
		/// </summary>
		public static bool NoiseIsolation(Bitmap pcGray, int nTimes, bool bRemoveBlack)
		{
			Bitmap pcDst = pcGray;
			if (pcDst.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			// Unlike MaxValueGray, the format is checked before the count, so a wrong format fails
			// even when nTimes is 0. The count is then treated the same way: 0 or less returns
			// true, above 50 becomes 50.
			if (nTimes <= 0)
			{
				return true;
			}
			if (nTimes > 50)
			{
				nTimes = 50;
			}
			BitmapData pScanDst = pcDst.LockBits(new Rectangle(0, 0, pcDst.Width, pcDst.Height), ImageLockMode.ReadWrite, pcDst.PixelFormat);
			// The order of the two passes decides the result. With bRemoveBlack the max pass runs
			// first and the min pass follows with the same count; otherwise min runs first. Both
			// passes work on the same buffer.
			if (bRemoveBlack)
			{
				PictureProcessArithm.DllInterface.MaxValueGrayDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nTimes);
				PictureProcessArithm.DllInterface.MinValueGrayDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nTimes);
			}
			else
			{
				PictureProcessArithm.DllInterface.MinValueGrayDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nTimes);
				PictureProcessArithm.DllInterface.MaxValueGrayDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nTimes);
			}
			pcDst.UnlockBits(pScanDst);
			return true;
		}
		/// <summary>
		/// Shifts pcDstGray in place so that its mean gray level moves to that of pcBaseGray;
		/// pcBaseGray is only measured.
		/// </summary>
		public static bool PreserveIntensity(Bitmap pcBaseGray, Bitmap pcDstGray)
		{
			if (pcBaseGray.PixelFormat != PixelFormat.Format8bppIndexed || pcDstGray.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanBase = pcBaseGray.LockBits(new Rectangle(0, 0, pcBaseGray.Width, pcBaseGray.Height), ImageLockMode.ReadWrite, pcBaseGray.PixelFormat);
			BitmapData pScanDst = pcDstGray.LockBits(new Rectangle(0, 0, pcDstGray.Width, pcDstGray.Height), ImageLockMode.ReadWrite, pcDstGray.PixelFormat);
			float fAverageBase = PictureProcessArithm.DllInterface.getAverageDll(pScanBase.Scan0, pScanBase.Width, pScanBase.Stride, pScanBase.Height);
			float fAverageDst = PictureProcessArithm.DllInterface.getAverageDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height);
			// The difference of the means is truncated toward zero. A base mean of 120.7 and a
			// destination mean of 100.2 give 20.5, so the offset is 20; -20.5 would give -20.
			int nOffset = (int)(fAverageBase - fAverageDst);
			// The offset is applied with the same extern that AdjustGray uses, while the
			// destination is still locked.
			PictureProcessArithm.DllInterface.AdjustGrayDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nOffset);
			pcBaseGray.UnlockBits(pScanBase);
			pcDstGray.UnlockBits(pScanDst);
			return true;
		}
		/// <summary>
		/// Cleans a two-level image by running expand and erode the same number of times with
		/// 4-neighbour connectivity (false), under one lock. nTimes is not clamped here.
		/// </summary>
		public static bool RemoveDarkOrBrightNoise(Bitmap pcMono, int nTimes, bool bRemoveBlack)
		{
			Bitmap pcDst = pcMono;
			if (pcDst.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanDst = pcMono.LockBits(new Rectangle(0, 0, pcMono.Width, pcMono.Height), ImageLockMode.ReadWrite, pcMono.PixelFormat);
			// With bRemoveBlack, expand runs before erode; otherwise erode runs first. Swapping
			// the order swaps which kind of noise is removed.
			if (bRemoveBlack)
			{
				PictureProcessArithm.DllInterface.expandDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nTimes, false);
				PictureProcessArithm.DllInterface.erodeDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nTimes, false);
			}
			else
			{
				PictureProcessArithm.DllInterface.erodeDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nTimes, false);
				PictureProcessArithm.DllInterface.expandDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nTimes, false);
			}
			pcMono.UnlockBits(pScanDst);
			return true;
		}
		/// <summary>
		/// In-place search on an 8-bit image that forwards contrast, gap and scale unchanged.
		/// </summary>
		public static bool findThreadObjects(Bitmap pcGray, int nMinContrast, int nMaxThreadGap, float fScale)
		{
			Bitmap pcDst = pcGray;
			if (pcDst.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanDst = pcDst.LockBits(new Rectangle(0, 0, pcDst.Width, pcDst.Height), ImageLockMode.ReadWrite, pcDst.PixelFormat);
			PictureProcessArithm.DllInterface.findThreadObjectsDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nMinContrast, nMaxThreadGap, fScale);
			pcDst.UnlockBits(pScanDst);
			return true;
		}
		/// <summary>
		/// In-place shading correction of an 8-bit image with an integer radius.
		/// </summary>
		public static bool ShadingCorrection(Bitmap pcGray, int nRadius)
		{
			Bitmap pcDst = pcGray;
			if (pcDst.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanDst = pcDst.LockBits(new Rectangle(0, 0, pcDst.Width, pcDst.Height), ImageLockMode.ReadWrite, pcDst.PixelFormat);
			PictureProcessArithm.DllInterface.ShadingCorrectionDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, nRadius);
			pcDst.UnlockBits(pScanDst);
			return true;
		}
		/// <summary>
		/// In-place border strengthening of an 8-bit image with a float ratio.
		/// </summary>
		public static bool strengthBorder(Bitmap pcGray, float fRatio)
		{
			Bitmap pcDst = pcGray;
			if (pcDst.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			BitmapData pScanDst = pcDst.LockBits(new Rectangle(0, 0, pcDst.Width, pcDst.Height), ImageLockMode.ReadWrite, pcDst.PixelFormat);
			PictureProcessArithm.DllInterface.strengthBorderDll(pScanDst.Scan0, pScanDst.Width, pScanDst.Stride, pScanDst.Height, fRatio);
			pcDst.UnlockBits(pScanDst);
			return true;
		}
		/// <summary>
		/// Combines pcGraySrc into pcGrayDst in place. Both must be 8-bit and the same size; the
		/// source is only read.
		/// </summary>
		public static bool subtractGray(Bitmap pcGrayDst, Bitmap pcGraySrc)
		{
			if (pcGrayDst.PixelFormat != PixelFormat.Format8bppIndexed || pcGraySrc.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片.");
				return false;
			}
			if (pcGrayDst.Width != pcGraySrc.Width || pcGrayDst.Height != pcGraySrc.Height)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImageSize", "两图像尺寸必须相同.");
				return false;
			}
			BitmapData pScanSrc = pcGraySrc.LockBits(new Rectangle(0, 0, pcGraySrc.Width, pcGraySrc.Height), ImageLockMode.ReadWrite, pcGraySrc.PixelFormat);
			BitmapData pScanDst = pcGrayDst.LockBits(new Rectangle(0, 0, pcGrayDst.Width, pcGrayDst.Height), ImageLockMode.ReadWrite, pcGrayDst.PixelFormat);
			// Only the source's width, stride and height are passed, so the destination is read
			// with that same row layout.
			PictureProcessArithm.DllInterface.subtractGrayDll(pScanDst.Scan0, pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height);
			pcGrayDst.UnlockBits(pScanDst);
			pcGraySrc.UnlockBits(pScanSrc);
			return true;
		}
		/// <summary>
		/// Applies rotation about (fCenX, fCenY), a move and a scale to an 8-bit or 16-bit gray
		/// image in place. The format decides which extern runs.
		/// </summary>
		public static bool TransformGray(Bitmap pcGray, float fCenX, float fCenY, float fAngle, float fMovX, float fMovY, float fScaleW, float fScaleH)
		{
			Bitmap pcSrc = pcGray;
			if (pcSrc.PixelFormat != PixelFormat.Format8bppIndexed && pcSrc.PixelFormat != PixelFormat.Format16bppGrayScale)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage816", "图片非8位或16位灰度图片.");
				return false;
			}
			BitmapData pScanSrc = pcSrc.LockBits(new Rectangle(0, 0, pcSrc.Width, pcSrc.Height), ImageLockMode.ReadWrite, pcSrc.PixelFormat);
			// The 16-bit path takes the same arguments. The stride from LockBits already counts
			// two bytes per pixel.
			if (pcSrc.PixelFormat == PixelFormat.Format8bppIndexed)
			{
				PictureProcessArithm.DllInterface.TransformGrayDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, fCenX, fCenY, fAngle, fMovX, fMovY, fScaleW, fScaleH);
			}
			else
			{
				PictureProcessArithm.DllInterface.TransformGray16Dll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, fCenX, fCenY, fAngle, fMovX, fMovY, fScaleW, fScaleH);
			}
			pcSrc.UnlockBits(pScanSrc);
			return true;
		}
		/// <summary>
		/// Rotates by Angle about RotCenter and then moves an 8-bit, 16-bit gray or 24-bit RGB
		/// image in place. BackVal, 0 by default, is forwarded unchanged.
		/// </summary>
		public static bool rotateAndMove(Bitmap Bmp, PointF RotCenter, float Angle, float MoveX, float MoveY, int BackVal = 0)
		{
			Bitmap pcSrc = Bmp;
			if (pcSrc.PixelFormat != PixelFormat.Format8bppIndexed && pcSrc.PixelFormat != PixelFormat.Format16bppGrayScale && pcSrc.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位或16位灰度图片");
				return false;
			}
			BitmapData pScanSrc = pcSrc.LockBits(new Rectangle(0, 0, pcSrc.Width, pcSrc.Height), ImageLockMode.ReadWrite, pcSrc.PixelFormat);
			// Three separate externs handle the three formats. The 24-bit one gets no stride, only
			// width and height.
			if (pcSrc.PixelFormat == PixelFormat.Format8bppIndexed)
			{
				PictureProcessArithm.DllInterface.rotateAndMoveDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, RotCenter.X, RotCenter.Y, Angle, MoveX, MoveY, BackVal);
			}
			else if (pcSrc.PixelFormat == PixelFormat.Format16bppGrayScale)
			{
				PictureProcessArithm.DllInterface.rotateAndMove16Dll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Stride, pScanSrc.Height, RotCenter.X, RotCenter.Y, Angle, MoveX, MoveY, BackVal);
			}
			else
			{
				PictureProcessArithm.DllInterface.rotateAndMoveDIBDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Height, RotCenter.X, RotCenter.Y, Angle, MoveX, MoveY, BackVal);
			}
			pcSrc.UnlockBits(pScanSrc);
			return true;
		}
		/// <summary>
		/// Applies an angle, centre, scale and integer move to a 24-bit image in place. Note the
		/// argument order: the angle comes before the centre, unlike TransformGray.
		/// </summary>
		public static bool TransformDIB(Bitmap pcDIB, float fAngle, int nCenX, int nCenY, float fScaleW, float fScaleH, int nMovX, int nMovY)
		{
			Bitmap pcSrc = pcDIB;
			if (pcSrc.PixelFormat != PixelFormat.Format24bppRgb)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage24G", "图片非24位灰度图片.");
				return false;
			}
			BitmapData pScanSrc = pcDIB.LockBits(new Rectangle(0, 0, pcSrc.Width, pcSrc.Height), ImageLockMode.ReadWrite, pcSrc.PixelFormat);
			PictureProcessArithm.DllInterface.TransformDIBDll(pScanSrc.Scan0, pScanSrc.Width, pScanSrc.Height, fAngle, nCenX, nCenY, fScaleW, fScaleH, nMovX, nMovY);
			pcDIB.UnlockBits(pScanSrc);
			return true;
		}
		/// <summary>
		/// Copies Area from an 8-bit image into a new bitmap reduced by a power of two; Average is
		/// forwarded to the native side. SubGray8 receives the result, or stays null on any
		/// failure.
		/// </summary>
		public static bool getSubGray(Bitmap Gray8, Rectangle Area, int ScaleDeg, bool Average, out Bitmap SubGray8)
		{
			// The out parameter is set first, so every return path leaves it defined, and null
			// unless the copy succeeds.
			SubGray8 = null;
			if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片");
				return false;
			}
			if (ScaleDeg < 0)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgScale", "缩放等级不能小于0");
				return false;
			}
			// The output size is the area shifted right by ScaleDeg. A 100 by 60 area with
			// ScaleDeg 3 gives 12 by 7; with ScaleDeg 7, 60 shifts to 0 and the call fails with
			// the scale-too-large message.
			int nWidth = Area.Width >> ScaleDeg;
			int nHeight = Area.Height >> ScaleDeg;
			if (nWidth == 0 || nHeight == 0)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgScaleBig", "缩放等级太大");
				return false;
			}
			SubGray8 = new Bitmap(nWidth, nHeight, PixelFormat.Format8bppIndexed);
			ColorPalette pPale = SubGray8.Palette;
			for (int i = 0; i < pPale.Entries.Length; i++)
			{
				pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
			}
			SubGray8.Palette = pPale;
			BitmapData pScanGray = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
			BitmapData pScanSub = SubGray8.LockBits(new Rectangle(0, 0, SubGray8.Width, SubGray8.Height), ImageLockMode.ReadWrite, SubGray8.PixelFormat);
			// Area.X and Area.Y are passed as the start in source pixels. Area's width and height
			// reach the native side only through the output size.
			PictureProcessArithm.DllInterface.getSubGrayScaleDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, pScanSub.Scan0, pScanSub.Width, pScanSub.Stride, pScanSub.Height, Area.X, Area.Y, ScaleDeg, Average);
			Gray8.UnlockBits(pScanGray);
			SubGray8.UnlockBits(pScanSub);
			return true;
		}

		/// <summary>  
		/// 调整灰度图像中的明暗。从左往右，从上往下线性调整。  
		/// GrayOffsetLeftTop：左上角的亮度偏移，GrayOffsetRightTop：右上角的亮度偏移，GrayOffsetLeftBtm：左下角的亮度偏移，GrayOffsetRightBtm：右下角的亮度偏移
		/// </summary>  
		public static bool adjustBrightnessLinear(Bitmap Gray8, int GrayOffsetLeftTop, int GrayOffsetRightTop, int GrayOffsetLeftBtm, int GrayOffsetRightBtm)
		{
			// Checks the format and then forwards the four corner offsets in the order left top,
			// right top, left bottom, right bottom.
			if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片");
				return false;
			}
			BitmapData pScanGray = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
			PictureProcessArithm.DllInterface.adjustBrightnessLinearDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, GrayOffsetLeftTop, GrayOffsetRightTop, GrayOffsetLeftBtm, GrayOffsetRightBtm);
			Gray8.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// In-place call on an 8-bit image. The arguments are forwarded in the order nReplaceType,
		/// nErr, nAcc, which differs from the catalogue's list order.
		/// </summary>
		public static bool smartBrightnessCorrect(Bitmap Gray8, int nReplaceType,int nErr , int nAcc)
		{
			if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片");
				return false;
			}
			BitmapData pScanGray = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
			PictureProcessArithm.DllInterface.smartBrightnessCorrectDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nReplaceType,nErr, nAcc);
			Gray8.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// In-place filter of an 8-bit image with a radius and an acceleration level.
		/// </summary>
		public static bool MaxMinGray(Bitmap Gray8,int nRadius, int nAcc)
		{
			if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片");
				return false;
			}
			BitmapData pScanGray = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
			PictureProcessArithm.DllInterface.MaxMinGrayDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, nRadius, nAcc);
			Gray8.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// 平移直方图，调节亮度置顶
		/// fWhiteCut：顶端剪切百分比
		/// </summary>
		public static bool TopHistogramGray(Bitmap Gray8, float fWhiteCut)
		{
			// Checks the format and forwards fWhiteCut; BottomHistogramGray below does the same
			// with fBlackCut.
			if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片");
				return false;
			}
			BitmapData pScanGray = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
			PictureProcessArithm.DllInterface.TopHistogramGrayDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, fWhiteCut);
			Gray8.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// 平移直方图，调节亮度置底
		/// fBlackCut：底部剪切百分比
		/// </summary>
		public static bool BottomHistogramGray(Bitmap Gray8, float fBlackCut)
		{
			if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片");
				return false;
			}
			BitmapData pScanGray = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
			PictureProcessArithm.DllInterface.BottomHistogramGrayDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, fBlackCut);
			Gray8.UnlockBits(pScanGray);
			return true;
		}
		/// <summary>
		/// In-place call on an 8-bit image with a threshold and a White flag, sent as a one-byte
		/// bool.
		/// </summary>
		public static bool correctBrightnessLinear(Bitmap Gray8, int Thresh, bool White)
		{
			if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片");
				return false;
			}
			BitmapData pScanGray = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
			PictureProcessArithm.DllInterface.correctBrightnessLinearDll(pScanGray.Scan0, pScanGray.Width, pScanGray.Stride, pScanGray.Height, Thresh, White);
			Gray8.UnlockBits(pScanGray);
			return true;
		}

		/// <summary>
		/// Merges several equally sized 8-bit images into ResultGray8 using the chosen MergeType.
		/// The result bitmap is reused when it already fits, and replaced otherwise.
		/// </summary>
		public static bool mergeGray8Images(Bitmap[] Bmps, MergeType MergeType, ref Bitmap ResultGray8)
		{
			// An empty array counts as success and leaves ResultGray8 exactly as passed in,
			// including null.
			if (Bmps.Length == 0)
			{
				return true;
			}
			for (int i = 0; i < Bmps.Length; i++)
			{
				if (Bmps[i].PixelFormat != PixelFormat.Format8bppIndexed)
				{
					LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片");
					return false;
				}
			}
			for (int i = 1; i < Bmps.Length; i++)
			{
				if (Bmps[i].Width != Bmps[0].Width || Bmps[i].Height != Bmps[0].Height)
				{
					LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImageSize", "两图像尺寸必须相同.");
					return false;
				}
			}
			// A result with the wrong format, and then one with the wrong size, is disposed and
			// dropped, so the code that follows always sees either null or a usable 8-bit bitmap
			// of the inputs' size.
			if (ResultGray8 != null && ResultGray8.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				ResultGray8.Dispose();
				ResultGray8 = null;
			}
			if (ResultGray8 != null)
			{
				if (ResultGray8.Width != Bmps[0].Width || ResultGray8.Height != Bmps[0].Height)
				{
					ResultGray8.Dispose();
					ResultGray8 = null;
				}
			}
			// A new result is created only when none survived the checks. Its palette is not
			// rebuilt to a gray ramp here.
			if (ResultGray8 == null)
			{
				ResultGray8 = new Bitmap(Bmps[0].Width, Bmps[0].Height, PixelFormat.Format8bppIndexed);
			}
			BitmapData[] pScanGray8 = new BitmapData[Bmps.Length];
			// The Scan0 pointers of all locked inputs are gathered into one IntPtr array, which
			// the marshaller passes to native code as an array of pointers.
			IntPtr[] ppuchBufferGray8 = new IntPtr[Bmps.Length];
			for (int i = 0; i < Bmps.Length; i++)
			{
				pScanGray8[i] = Bmps[i].LockBits(new Rectangle(0, 0, Bmps[i].Width, Bmps[i].Height), ImageLockMode.ReadWrite, Bmps[i].PixelFormat);
				ppuchBufferGray8[i] = pScanGray8[i].Scan0;
			}
			BitmapData pScanGrayRet = ResultGray8.LockBits(new Rectangle(0, 0, ResultGray8.Width, ResultGray8.Height), ImageLockMode.ReadWrite, ResultGray8.PixelFormat);
			// Only the result's stride is passed. Every input is read with it, relying on the
			// equal sizes and formats checked above. The enum is cast to int, so its numeric
			// values form the contract with the native side.
			PictureProcessArithm.DllInterface.mergeGray8sDll(pScanGrayRet.Scan0, ppuchBufferGray8, pScanGrayRet.Width, pScanGrayRet.Stride, pScanGrayRet.Height, Bmps.Length, (int)MergeType);
			ResultGray8.UnlockBits(pScanGrayRet);
			// Every input stays locked until the native merge returns, and is only then unlocked.
			for (int i = 0; i < Bmps.Length; i++)
			{
				Bmps[i].UnlockBits(pScanGray8[i]);
			}
			return true;
		}
		/// <summary>
		/// The 16-bit version of the merge above, with the same reuse-or-replace handling for
		/// ResultGray16.
		/// </summary>
		public static bool mergeGray16Images(Bitmap[] Bmps, MergeType MergeType, ref Bitmap ResultGray16)
		{
			if (Bmps.Length == 0)
			{
				return true;
			}
			for (int i = 0; i < Bmps.Length; i++)
			{
				if (Bmps[i].PixelFormat != PixelFormat.Format16bppGrayScale)
				{
					LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage16", "图片非16位灰度图片");
					return false;
				}
			}
			for (int i = 1; i < Bmps.Length; i++)
			{
				if (Bmps[i].Width != Bmps[0].Width || Bmps[i].Height != Bmps[0].Height)
				{
					LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImageSize", "两图像尺寸必须相同.");
					return false;
				}
			}
			if (ResultGray16 != null && ResultGray16.PixelFormat != PixelFormat.Format16bppGrayScale)
			{
				ResultGray16.Dispose();
				ResultGray16 = null;
			}
			if (ResultGray16 != null)
			{
				if (ResultGray16.Width != Bmps[0].Width || ResultGray16.Height != Bmps[0].Height)
				{
					ResultGray16.Dispose();
					ResultGray16 = null;
				}
			}
			if (ResultGray16 == null)
			{
				ResultGray16 = new Bitmap(Bmps[0].Width, Bmps[0].Height, PixelFormat.Format16bppGrayScale);
			}
			BitmapData[] pScanGray16 = new BitmapData[Bmps.Length];
			IntPtr[] ppuchBufferGray16 = new IntPtr[Bmps.Length];
			for (int i = 0; i < Bmps.Length; i++)
			{
				pScanGray16[i] = Bmps[i].LockBits(new Rectangle(0, 0, Bmps[i].Width, Bmps[i].Height), ImageLockMode.ReadWrite, Bmps[i].PixelFormat);
				ppuchBufferGray16[i] = pScanGray16[i].Scan0;
			}
			BitmapData pScanGrayRet = ResultGray16.LockBits(new Rectangle(0, 0, ResultGray16.Width, ResultGray16.Height), ImageLockMode.ReadWrite, ResultGray16.PixelFormat);
			PictureProcessArithm.DllInterface.mergeGray16sDll(pScanGrayRet.Scan0, ppuchBufferGray16, pScanGrayRet.Width, pScanGrayRet.Stride, pScanGrayRet.Height, Bmps.Length, (int)MergeType);
			ResultGray16.UnlockBits(pScanGrayRet);
			for (int i = 0; i < Bmps.Length; i++)
			{
				Bmps[i].UnlockBits(pScanGray16[i]);
			}
			return true;
		}
		/// <summary>
		/// In-place merge: the first bitmap's buffer is both an input and the output, so Bmps[0] is
		/// overwritten. Fewer than two images means nothing to merge and returns true.
		/// </summary>
		public static bool mergeGray8Images(Bitmap[] Bmps, MergeType MergeType)
		{
			if (Bmps.Length < 2)
			{
				return true;
			}
			for (int i = 0; i < Bmps.Length; i++)
			{
				if (Bmps[i].PixelFormat != PixelFormat.Format8bppIndexed)
				{
					LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage8", "图片非8位灰度图片");
					return false;
				}
			}
			for (int i = 1; i < Bmps.Length; i++)
			{
				if (Bmps[i].Width != Bmps[0].Width || Bmps[i].Height != Bmps[0].Height)
				{
					LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImageSize", "两图像尺寸必须相同.");
					return false;
				}
			}
			BitmapData[] pScanGray8 = new BitmapData[Bmps.Length];
			IntPtr[] ppuchBufferGray8 = new IntPtr[Bmps.Length];
			for (int i = 0; i < Bmps.Length; i++)
			{
				pScanGray8[i] = Bmps[i].LockBits(new Rectangle(0, 0, Bmps[i].Width, Bmps[i].Height), ImageLockMode.ReadWrite, Bmps[i].PixelFormat);
				ppuchBufferGray8[i] = pScanGray8[i].Scan0;
			}
			// Scan0 of the first image appears both as the result pointer and as element 0 of the
			// input list.
			PictureProcessArithm.DllInterface.mergeGray8sDll(pScanGray8[0].Scan0, ppuchBufferGray8, pScanGray8[0].Width, pScanGray8[0].Stride, pScanGray8[0].Height, Bmps.Length, (int)MergeType);
			for (int i = 0; i < Bmps.Length; i++)
			{
				Bmps[i].UnlockBits(pScanGray8[i]);
			}
			return true;
		}
		/// <summary>
		/// The 16-bit in-place merge. Bmps[0] receives the result.
		/// </summary>
		public static bool mergeGray16Images(Bitmap[] Bmps, MergeType MergeType)
		{
			if (Bmps.Length < 2)
			{
				return true;
			}
			for (int i = 0; i < Bmps.Length; i++)
			{
				if (Bmps[i].PixelFormat != PixelFormat.Format16bppGrayScale)
				{
					LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImage16", "图片非16位灰度图片");
					return false;
				}
			}
			for (int i = 1; i < Bmps.Length; i++)
			{
				if (Bmps[i].Width != Bmps[0].Width || Bmps[i].Height != Bmps[0].Height)
				{
					LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgImageSize", "两图像尺寸必须相同.");
					return false;
				}
			}
			BitmapData[] pScanGray16 = new BitmapData[Bmps.Length];
			IntPtr[] ppuchBufferGray16 = new IntPtr[Bmps.Length];
			for (int i = 0; i < Bmps.Length; i++)
			{
				pScanGray16[i] = Bmps[i].LockBits(new Rectangle(0, 0, Bmps[i].Width, Bmps[i].Height), ImageLockMode.ReadWrite, Bmps[i].PixelFormat);
				ppuchBufferGray16[i] = pScanGray16[i].Scan0;
			}
			PictureProcessArithm.DllInterface.mergeGray16sDll(pScanGray16[0].Scan0, ppuchBufferGray16, pScanGray16[0].Width, pScanGray16[0].Stride, pScanGray16[0].Height, Bmps.Length, (int)MergeType);
			for (int i = 0; i < Bmps.Length; i++)
			{
				Bmps[i].UnlockBits(pScanGray16[i]);
			}
			return true;
		}
		/// <summary>
		/// Merges raw 8-bit buffers owned by the caller, with the result written into Bmps[0]. No
		/// format, size or null checks are made; the caller guarantees that every buffer has the
		/// given width, stride and height.
		/// </summary>
		public static bool mergeGray8Images(IntPtr[] Bmps, int Width, int Stride, int Height, MergeType MergeType)
		{
			if (Bmps.Length < 2)
			{
				return true;
			}
			DllInterface.mergeGray8sDll(Bmps[0], Bmps, Width, Stride, Height, Bmps.Length, (int)MergeType);
			return true;
		}
		/// <summary>
		/// The 16-bit raw-buffer merge, with the same caller-supplied layout and in-place result in
		/// Bmps[0].
		/// </summary>
		public static bool mergeGray16Images(IntPtr[] Bmps, int Width, int Stride, int Height, MergeType MergeType)
		{
			if (Bmps.Length < 2)
			{
				return true;
			}
			DllInterface.mergeGray16sDll(Bmps[0], Bmps, Width, Stride, Height, Bmps.Length, (int)MergeType);
			return true;
		}
		/// <summary>
		/// Instance method that copies a scaled area from a raw 8-bit buffer described by nWidth,
		/// nStride and nHeight, instead of from a Bitmap. The output size rules match the static
		/// getSubGray.
		/// </summary>
		public bool getSubGray(IntPtr GlobalGray8, int nWidth, int nStride, int nHeight, Rectangle Area, int ScaleDeg, bool Average, out Bitmap SubGray8)
		{
			SubGray8 = null;
			if (ScaleDeg < 0)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgScale", "缩放等级不能小于0");
				return false;
			}
			int nWidth2 = Area.Width >> ScaleDeg;
			int nHeight2 = Area.Height >> ScaleDeg;
			if (nWidth2 == 0 || nHeight2 == 0)
			{
				LastError = PictureProcessArithm.languageManager.GetValueOrDefault("frmSetting.MsgScaleBig", "缩放等级太大");
				return false;
			}
			SubGray8 = new Bitmap(nWidth2, nHeight2, PixelFormat.Format8bppIndexed);
			ColorPalette pPale = SubGray8.Palette;
			for (int i = 0; i < pPale.Entries.Length; i++)
			{
				pPale.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
			}
			SubGray8.Palette = pPale;
			BitmapData pScanSub = SubGray8.LockBits(new Rectangle(0, 0, SubGray8.Width, SubGray8.Height), ImageLockMode.ReadWrite, SubGray8.PixelFormat);
			// The caller's buffer is passed as is, with no locking, so it must stay valid and
			// unmoved for the whole call.
			PictureProcessArithm.DllInterface.getSubGrayScaleDll(GlobalGray8, nWidth, nStride, nHeight, pScanSub.Scan0, pScanSub.Width, pScanSub.Stride, pScanSub.Height, Area.X, Area.Y, ScaleDeg, Average);
			SubGray8.UnlockBits(pScanSub);
			return true;
		}
        /// <summary>
        /// P/Invoke declarations for PictureProcess.dll, which is loaded on first use; a missing
        /// file surfaces as DllNotFoundException at that first call. EntryPoint gives the exported
        /// name, and the C# name adds a Dll suffix. Every entry uses Cdecl to match the native
        /// exports.
        /// </summary>
        public class DllInterface
        {
            /// <summary>
            /// Arguments must match the native order exactly, because positions are not checked
            /// across the boundary.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "DIB2Gray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void DIB2GrayDll(IntPtr puchDIB, IntPtr puchGray, int nWidth, int nStrideGray, int nHeight);
            [DllImport("PictureProcess.dll", EntryPoint = "DIB2GrayExt", CallingConvention = CallingConvention.Cdecl)]
            public static extern void DIB2GrayExtDll(IntPtr puchDIB, IntPtr puchGray, int nWidth, int nStrideGray, int nHeight, int nType);
            /// <summary>
            /// Order here is width, height, stride, while most neighbours use width, stride,
            /// height.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "Gray2DIB", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Gray2DIBDll(IntPtr puchGray, IntPtr puchDIB, int nWidth, int nHeight, int nStrideGray);
            [DllImport("PictureProcess.dll", EntryPoint = "moveGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void moveGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nOffX, int nOffY);
            [DllImport("PictureProcess.dll", EntryPoint = "scaleGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void scaleGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchDstGray, int nDstWidth, int nDstStride, int nDstHeight);
            /// <summary>
            /// Destination first, then source. scaleLargeDeg and both Ext forms follow the same
            /// order.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "scaleSmallDeg", CallingConvention = CallingConvention.Cdecl)]
            public static extern void scaleSmallDegDll(IntPtr pchDestGray, int nWidthDst, int nStrideDst, int nHeightDst, IntPtr pchSrcGray, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nDeg);
            [DllImport("PictureProcess.dll", EntryPoint = "scaleLargeDeg", CallingConvention = CallingConvention.Cdecl)]
            public static extern void scaleLargeDegDll(IntPtr pchDestGray, int nWidthDst, int nStrideDst, int nHeightDst, IntPtr pchSrcGray, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nDeg);
            [DllImport("PictureProcess.dll", EntryPoint = "scaleSmallDegExt", CallingConvention = CallingConvention.Cdecl)]
            public static extern void scaleSmallDegExtDll(IntPtr pchDestGray, int nWidthDst, int nStrideDst, int nHeightDst, int nStartXDst, int nStartYDst, IntPtr pchSrcGray, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nDeg);
            [DllImport("PictureProcess.dll", EntryPoint = "scaleLargeDegExt", CallingConvention = CallingConvention.Cdecl)]
            public static extern void scaleLargeDegExtDll(IntPtr pchDestGray, int nWidthDst, int nStrideDst, int nHeightDst, int nStartXDst, int nStartYDst, IntPtr pchSrcGray, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nDeg);
            [DllImport("PictureProcess.dll", EntryPoint = "enlargeGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void enlargeGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nRadius, float fRatio);
            /// <summary>
            /// Only sizes are passed for the 24-bit buffers, no strides.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "scaleDIB", CallingConvention = CallingConvention.Cdecl)]
            public static extern void scaleDIBDll(IntPtr puchDIB, int nWidth, int nHeight, IntPtr puchDstDIB, int nDstWidth, int nDstHeight);
            /// <summary>
            /// Two strides follow the shared width and height: first the destination's, then the
            /// source's.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "overlay", CallingConvention = CallingConvention.Cdecl)]
            public static extern void overlayDll(IntPtr puchPicDst, IntPtr puchPicSrc, int nWidth, int nHeight, int nStrideDst, int nStrideSrc);
            [DllImport("PictureProcess.dll", EntryPoint = "DIBGetRChannel", CallingConvention = CallingConvention.Cdecl)]
            public static extern void DIBGetRChannelDll(IntPtr puchDIB, IntPtr puchGray, int nWidth, int nStrideGray, int nHeight);
            [DllImport("PictureProcess.dll", EntryPoint = "DIBGetGChannel", CallingConvention = CallingConvention.Cdecl)]
            public static extern void DIBGetGChannelDll(IntPtr puchDIB, IntPtr puchGray, int nWidth, int nStrideGray, int nHeight);
            [DllImport("PictureProcess.dll", EntryPoint = "DIBGetBChannel", CallingConvention = CallingConvention.Cdecl)]
            public static extern void DIBGetBChannelDll(IntPtr puchDIB, IntPtr puchGray, int nWidth, int nStrideGray, int nHeight);
            /// <summary>
            /// MarshalAs I1 sends bool as a single byte, matching a one-byte native bool rather
            /// than the default four-byte Win32 BOOL. The same attribute is repeated on every bool
            /// parameter below.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "Gray2Mono", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Gray2MonoDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nStartThresh, int nEndThresh, [MarshalAs(UnmanagedType.I1)] bool bInverse);
            [DllImport("PictureProcess.dll", EntryPoint = "expand", CallingConvention = CallingConvention.Cdecl)]
            public static extern void expandDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nTimes, [MarshalAs(UnmanagedType.I1)] bool bNeighbour8);
            [DllImport("PictureProcess.dll", EntryPoint = "erode", CallingConvention = CallingConvention.Cdecl)]
            public static extern void erodeDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nTimes, [MarshalAs(UnmanagedType.I1)] bool bNeighbour8);

            [DllImport("PictureProcess.dll", EntryPoint = "expandKeepShape", CallingConvention = CallingConvention.Cdecl)]
            public static extern void expandKeepShapeDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nTimes, float fAcc);
            [DllImport("PictureProcess.dll", EntryPoint = "erodeKeepShape", CallingConvention = CallingConvention.Cdecl)]
            public static extern void erodeKeepShapeDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nTimes, float fAcc);

            [DllImport("PictureProcess.dll", EntryPoint = "AutoThreshold", CallingConvention = CallingConvention.Cdecl)]
            public static extern void AutoThresholdDll(IntPtr puchGray, int nWidth, int nStride, int nHeight);
            [DllImport("PictureProcess.dll", EntryPoint = "inverseGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void inverseGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight);
            [DllImport("PictureProcess.dll", EntryPoint = "Gamma", CallingConvention = CallingConvention.Cdecl)]
            public static extern void GammaDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fGamma);
            [DllImport("PictureProcess.dll", EntryPoint = "Bigamma", CallingConvention = CallingConvention.Cdecl)]
            public static extern void BigammaDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fGamma);
            [DllImport("PictureProcess.dll", EntryPoint = "fitHistogram", CallingConvention = CallingConvention.Cdecl)]
            public static extern void fitHistogramDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fBlackCut, float fWhiteCut);
            [DllImport("PictureProcess.dll", EntryPoint = "AdjustGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void AdjustGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nAddBrightness);
            [DllImport("PictureProcess.dll", EntryPoint = "AdjustDIB", CallingConvention = CallingConvention.Cdecl)]
            public static extern void AdjustDIBDll(IntPtr puchDIB, int nWidth, int nHeight, int nAddBrightNessR, int nAddBrightNessG, int nAddBrightNessB);
            [DllImport("PictureProcess.dll", EntryPoint = "findDetail", CallingConvention = CallingConvention.Cdecl)]
            public static extern void findDetailDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nMaxDetailWidth, [MarshalAs(UnmanagedType.I1)] bool bHer, [MarshalAs(UnmanagedType.I1)] bool bVer, [MarshalAs(UnmanagedType.I1)] bool bBorderCut, [MarshalAs(UnmanagedType.I1)] bool bBrightDetail, [MarshalAs(UnmanagedType.I1)] bool bDarkDetail);
            [DllImport("PictureProcess.dll", EntryPoint = "filterDetail", CallingConvention = CallingConvention.Cdecl)]
            public static extern void filterDetailDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nMaxDetailWidth, [MarshalAs(UnmanagedType.I1)] bool bHer, [MarshalAs(UnmanagedType.I1)] bool bVer, [MarshalAs(UnmanagedType.I1)] bool bBorderCut);
            [DllImport("PictureProcess.dll", EntryPoint = "filterArea", CallingConvention = CallingConvention.Cdecl)]
            public static extern void filterAreaDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nMinArea, int nMaxArea, [MarshalAs(UnmanagedType.I1)] bool bWhiteArea);

            [DllImport("PictureProcess.dll", EntryPoint = "keepArea", CallingConvention = CallingConvention.Cdecl)]
            public static extern void keepAreaDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nMinArea, int nMaxArea, [MarshalAs(UnmanagedType.I1)] bool bWhiteArea);

            /// <summary>
            /// The source is described first, then the sub-image buffer with its own stride, then
            /// the start point. setSubGray takes the same layout.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "getSubGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void getSubGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY);
            [DllImport("PictureProcess.dll", EntryPoint = "getSubGrayExt", CallingConvention = CallingConvention.Cdecl)]
            public static extern void getSubGrayExtDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nCenX, int nCenY, float fAngle);
            [DllImport("PictureProcess.dll", EntryPoint = "getSubDIB", CallingConvention = CallingConvention.Cdecl)]
            public static extern void getSubDIBDll(IntPtr puchDIB, int nWidth, int nHeight, IntPtr puchSubDIB, int nSubWidth, int nSubHeight, int nStartX, int nStartY);
            [DllImport("PictureProcess.dll", EntryPoint = "getSubDIBExt", CallingConvention = CallingConvention.Cdecl)]
            public static extern void getSubDIBExtDll(IntPtr puchDIB, int nWidth, int nHeight, IntPtr puchSubDIB, int nSubWidth, int nSubHeight, int nCenX, int nCenY, float fAngle);
            [DllImport("PictureProcess.dll", EntryPoint = "setSubGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void setSubGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY);
            [DllImport("PictureProcess.dll", EntryPoint = "setSubDIB", CallingConvention = CallingConvention.Cdecl)]
            public static extern void setSubDIBDll(IntPtr puchDIB, int nWidth, int nHeight, IntPtr puchSubDIB, int nSubWidth, int nSubHeight, int nStartX, int nStartY);

            [DllImport("PictureProcess.dll", EntryPoint = "FastBlur", CallingConvention = CallingConvention.Cdecl)]
            public static extern void FastBlurDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nRadius);
            [DllImport("PictureProcess.dll", EntryPoint = "GaussianBlur", CallingConvention = CallingConvention.Cdecl)]
            public static extern void GaussianBlurDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fSigma);
            [DllImport("PictureProcess.dll", EntryPoint = "GaussianBlurFast", CallingConvention = CallingConvention.Cdecl)]
            public static extern void GaussianBlurFastDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fSigma);

            [DllImport("PictureProcess.dll", EntryPoint = "adjustContrast", CallingConvention = CallingConvention.Cdecl)]
            public static extern void adjustContrastDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fRatio, int nGrayOffset);
            [DllImport("PictureProcess.dll", EntryPoint = "adjustContrastExt", CallingConvention = CallingConvention.Cdecl)]
            public static extern void adjustContrastExtDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fRatio, int nStart, int nEnd);

            /// <summary>
            /// The wrappers pass their repeat count in this nRatio slot; the Ext variant adds a
            /// direction flag.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "MaxValueGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void MaxValueGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nRatio);
            [DllImport("PictureProcess.dll", EntryPoint = "MaxValueGrayExt", CallingConvention = CallingConvention.Cdecl)]
            public static extern void MaxValueGrayExtDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nRatio, [MarshalAs(UnmanagedType.I1)] bool bHer);
            [DllImport("PictureProcess.dll", EntryPoint = "MinValueGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void MinValueGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nRatio);
            [DllImport("PictureProcess.dll", EntryPoint = "MinValueGrayExt", CallingConvention = CallingConvention.Cdecl)]
            public static extern void MinValueGrayExtDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nRatio, [MarshalAs(UnmanagedType.I1)] bool bHer);
            [DllImport("PictureProcess.dll", EntryPoint = "findBorderGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void findBorderGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nOperator);

            [DllImport("PictureProcess.dll", EntryPoint = "flip", CallingConvention = CallingConvention.Cdecl)]
            public static extern void flipDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bHer, [MarshalAs(UnmanagedType.I1)] bool bVer);

            /// <summary>
            /// Returns the number of points written into pfBuff. nBuffLen is given in floats, not
            /// in points.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "getSmallPoints", CallingConvention = CallingConvention.Cdecl)]
            public static extern int getSmallPointsDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nPointWidth, int nThreshold, IntPtr pfBuff, int nBuffLen);

            /// <summary>
            /// The float mean is returned directly from native code.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "getAverage", CallingConvention = CallingConvention.Cdecl)]
            public static extern float getAverageDll(IntPtr puchGray, int nWidth, int nStride, int nHeight);
            [DllImport("PictureProcess.dll", EntryPoint = "correctBrightness", CallingConvention = CallingConvention.Cdecl)]
            public static extern void correctBrightnessDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fDarkenRatio);
            [DllImport("PictureProcess.dll", EntryPoint = "correctBrightnessWithWhiteBoard", CallingConvention = CallingConvention.Cdecl)]
            public static extern void correctBrightnessWithWhiteBoardDll(IntPtr puchGray, IntPtr puchWhiteBoard, int nWidth, int nStride, int nHeight);

            [DllImport("PictureProcess.dll", EntryPoint = "expandBorder", CallingConvention = CallingConvention.Cdecl)]
            public static extern void expandBorderDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nDir, int nTimes);
            [DllImport("PictureProcess.dll", EntryPoint = "erodeBorder", CallingConvention = CallingConvention.Cdecl)]
            public static extern void erodeBorderDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nDir, int nTimes);
            [DllImport("PictureProcess.dll", EntryPoint = "extractBorder", CallingConvention = CallingConvention.Cdecl)]
            public static extern void extractBorderDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bHer, [MarshalAs(UnmanagedType.I1)] bool bVer);

            [DllImport("PictureProcess.dll", EntryPoint = "findThreadObjects", CallingConvention = CallingConvention.Cdecl)]
            public static extern void findThreadObjectsDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nMinContrast, int nMaxThreadGap, float fScale);
            [DllImport("PictureProcess.dll", EntryPoint = "ShadingCorrection", CallingConvention = CallingConvention.Cdecl)]
            public static extern void ShadingCorrectionDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nRadius);
            [DllImport("PictureProcess.dll", EntryPoint = "strengthBorder", CallingConvention = CallingConvention.Cdecl)]
            public static extern void strengthBorderDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fRatio);

            /// <summary>
            /// One stride serves both buffers.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "subtractGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void subtractGrayDll(IntPtr puchGrayDst, IntPtr puchGraySrc, int nWidth, int nStride, int nHeight);

            [DllImport("PictureProcess.dll", EntryPoint = "TransformGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void TransformGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fAngle, float fMovX, float fMovY, float fScaleW, float fScaleH);
            [DllImport("PictureProcess.dll", EntryPoint = "TransformGray16", CallingConvention = CallingConvention.Cdecl)]
            public static extern void TransformGray16Dll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fAngle, float fMovX, float fMovY, float fScaleW, float fScaleH);


            [DllImport("PictureProcess.dll", EntryPoint = "rotateAndMove", CallingConvention = CallingConvention.Cdecl)]
            public static extern void rotateAndMoveDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fRotCenX, float fRotCenY, float fAngle, float fMoveX, float fMoveY, int nBackVal);
            [DllImport("PictureProcess.dll", EntryPoint = "rotateAndMoveDIB", CallingConvention = CallingConvention.Cdecl)]
            public static extern void rotateAndMoveDIBDll(IntPtr puchDIB, int nWidth, int nHeight, float fRotCenX, float fRotCenY, float fAngle, float fMoveX, float fMoveY, int nBackVal);
            /// <summary>
            /// The exported name rotateAndMoveGray16 differs from the C# name rotateAndMove16Dll;
            /// only the EntryPoint must match the library.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "rotateAndMoveGray16", CallingConvention = CallingConvention.Cdecl)]
            public static extern void rotateAndMove16Dll(IntPtr puchGray16, int nWidth, int nStride, int nHeight, float fRotCenX, float fRotCenY, float fAngle, float fMoveX, float fMoveY, int nBackVal);

            [DllImport("PictureProcess.dll", EntryPoint = "TransformDIB", CallingConvention = CallingConvention.Cdecl)]
            public static extern void TransformDIBDll(IntPtr puchGray, int nWidth, int nHeight, float fAngle, int nCenX, int nCenY, float fScaleW, float fScaleH, int nMovX, int nMovY);

            [DllImport("PictureProcess.dll", EntryPoint = "MiddleValueXYOr", CallingConvention = CallingConvention.Cdecl)]
            public static extern void MiddleValueXYOrDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bKeepBright, int nRadius);
            [DllImport("PictureProcess.dll", EntryPoint = "MiddleValue", CallingConvention = CallingConvention.Cdecl)]
            public static extern void MiddleValueDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bX, int nRadius);

            [DllImport("PictureProcess.dll", EntryPoint = "getSubGrayScale", CallingConvention = CallingConvention.Cdecl)]
            public static extern void getSubGrayScaleDll(IntPtr puchGray8, int nWidth, int nStride, int nHeight, IntPtr puchSubGray8, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY, int nScaleDeg, [MarshalAs(UnmanagedType.I1)] bool bAvg);

            [DllImport("PictureProcess.dll", EntryPoint = "adjustBrightnessLinear", CallingConvention = CallingConvention.Cdecl)]
            public static extern void adjustBrightnessLinearDll(IntPtr puchGray8, int nWidth, int nStride, int nHeight, int nLeftTop, int nRightTop, int nLeftBtm, int nRightBtm);

            [DllImport("PictureProcess.dll", EntryPoint = "smartBrightnessCorrect", CallingConvention = CallingConvention.Cdecl)]
            public static extern void smartBrightnessCorrectDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nReplaceType, int nErr, int nAcc);
            [DllImport("PictureProcess.dll", EntryPoint = "MaxMinGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void MaxMinGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nRadius, int nAcc);

            [DllImport("PictureProcess.dll", EntryPoint = "TopHistogramGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void TopHistogramGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fWhiteCut);
            [DllImport("PictureProcess.dll", EntryPoint = "BottomHistogramGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void BottomHistogramGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fBlackCut);
            /// <summary>
            /// The IntPtr[] is marshalled as a native array of buffer pointers, and nPicNum tells
            /// the native side its length.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "mergeGray8s", CallingConvention = CallingConvention.Cdecl)]
            public static extern void mergeGray8sDll(IntPtr puchGrayResult, IntPtr[] puchGray, int nWidth, int nStride, int nHeight, int nPicNum, int nType);
            [DllImport("PictureProcess.dll", EntryPoint = "mergeGray16s", CallingConvention = CallingConvention.Cdecl)]
            public static extern void mergeGray16sDll(IntPtr puchGrayResult, IntPtr[] puchGray, int nWidth, int nStride, int nHeight, int nPicNum, int nType);

            [DllImport("PictureProcess.dll", EntryPoint = "correctBrightnessLinear", CallingConvention = CallingConvention.Cdecl)]
            public static extern void correctBrightnessLinearDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nThresh, [MarshalAs(UnmanagedType.I1)] bool bWhite);
            /// <summary>
            /// Source and destination are described separately, so the destination can have the
            /// swapped width and height.
            /// </summary>
            [DllImport("PictureProcess.dll", EntryPoint = "rotate90", CallingConvention = CallingConvention.Cdecl)]
            public static extern void rotate90Dll(IntPtr puchGraySrc, int nWidthSrc, int nStrideSrc, int nHeightSrc, IntPtr puchGrayDst, int nWidthDst, int nStrideDst, int nHeightDst, [MarshalAs(UnmanagedType.I1)] bool bRotPositive);
            [DllImport("PictureProcess.dll", EntryPoint = "rotate90Ext", CallingConvention = CallingConvention.Cdecl)]
            public static extern void rotate90ExtDll(IntPtr puchGraySrc, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nROIx, int nROIy, int nROIWidth, int nROIHeight, IntPtr puchGrayDst, int nWidthDst, int nStrideDst, int nHeightDst, [MarshalAs(UnmanagedType.I1)] bool bRotPositive);


            /// <summary>
            /// Imports the memset and memcpy exports of ntdll.dll with a uint byte count.
            /// </summary>
            [DllImport("ntdll.dll")]
            public static extern IntPtr memset(IntPtr _Dst, int _Val, uint _Size);

            [DllImport("ntdll.dll")]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);
        }
		/// <summary>
		/// Selects the combining rule in the merge methods. Each member is cast to int and sent as
		/// nType, so the explicit numbers must stay as they are.
		/// </summary>
		public enum MergeType
		{
			Average = 0,
			PowAverage = 1,
			MaxMinDeviation = 2,
			Max = 3,
			Min = 4,
			MaxNeighbor = 5,
			Add = 6,
		};
	}
}
