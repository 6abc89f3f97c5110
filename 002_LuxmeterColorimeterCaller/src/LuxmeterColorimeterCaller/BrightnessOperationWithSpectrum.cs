/*
 * Wraps a native library that turns camera pixel values into illuminance using a light-source
 * spectrum and a sensor spectral response, and that corrects darkening in 16-bit grayscale images
 * or single pixels. Each public method flattens its managed structs into interleaved float arrays
 * before calling a native export: wavelength/intensity pairs, 8-float darken entries, and
 * wavelength/efficiency pairs. The setPixLuxPairs methods pass calibration pairs to the native
 * side and store a base exposure shared with BrightnessOperation, which adjustLux later uses to
 * rescale a reading. Colour cameras first merge their red, green and blue responses into one gray
 * response whose peak is 1.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Imaging;
namespace LuxmeterColorimeterCaller{
public class BrightnessOperationWithSpectrum{
	/// <summary>
	/// DarkenRatio6f needs at least six elements, because packing reads indices 0 to 5 into an
	/// 8-float entry.
	/// </summary>
	public struct DarkenInfo{
		public float Saturation;
		public int WaveLen;
		public float[] DarkenRatio6f;
	}
	/// <summary>
	/// WaveLen and Intensity are parallel arrays; every loop runs over WaveLen.Length, so Intensity
	/// must be at least that long.
	/// </summary>
	public struct SpectrumInfo{
		public int[] WaveLen;
		public float[] Intensity;
	}
	/// <summary>
	/// Keys are integer wavelengths that must match SpectrumInfo.WaveLen exactly; there is no
	/// interpolation between keys.
	/// </summary>
	public struct SpectrumResponse{
		public Dictionary<int,float> Efficiency;
	}

	/// <summary>
	/// The count arguments give numbers of pairs or entries, not numbers of floats in the packed
	/// arrays.
	/// </summary>
	[DllImport("LuxmeterColorimeter.dll",CallingConvention=CallingConvention.Cdecl,EntryPoint="setPixLuxPairsWithSpectrum")]
		protected extern static void setPixLuxPairsWithSpectrumDll(float[] pfPixLux,int nPairNum,float[] pfSpectrum,int nSpectrumWaveNum,float[] pfSR,int nSRWaveNum);
	[DllImport("LuxmeterColorimeter.dll",CallingConvention=CallingConvention.Cdecl,EntryPoint="Pix2LuxWithSpectrum")]
		protected extern static float Pix2LuxWithSpectrumDll(float fPixVal,float[] pfSpectrum,int nSpectrumWaveNum);
	[DllImport("LuxmeterColorimeter.dll",CallingConvention=CallingConvention.Cdecl,EntryPoint="DarkenCorrectWithSpectrum")]
		protected extern static void DarkenCorrectWithSpectrum(IntPtr puchGray16,int nWidth,int nStride,int nHeight,float[] pfDarkenInfos8f,int nInfoNum,float[] pfSpectrum,int nSpectrumWaveNum);
	[DllImport("LuxmeterColorimeter.dll",CallingConvention=CallingConvention.Cdecl,EntryPoint="DarkenCorrectPixWithSpectrum")]
		protected extern static void DarkenCorrectPixWithSpectrum(ref int pnPixVal,int nPixPosX,int nPixPosY,int nPicWidth,int nPicHeight,float[] pfDarkenInfos8f,int nInfoNum,float[] pfSpectrum,int nSpectrumWaveNum);

	//自动评估黑电平
	public static void AutoBlackLevel(ref SpectrumInfo Data,float BlackLevelRatio){
		// The ratio is clamped to 0..0.5, so at most the dimmest half of the samples is averaged.
		if(BlackLevelRatio > 0.5)
			BlackLevelRatio = 0.5f;
		if(BlackLevelRatio < 0)
			BlackLevelRatio = 0;
		// For example, 200 samples at ratio 0.1 average the 20 lowest values; the floor of 3 means
		// the spectrum needs at least 3 samples.
		int num = (int)(Data.WaveLen.Length * BlackLevelRatio);
		if(num < 3)
			num = 3;
		float blackLevel = 0;
		List<float> allIntensity = new List<float>();
		for(int i = 0;i < Data.WaveLen.Length;i ++){
			allIntensity.Add(Data.Intensity[i]);
		}
		// An ascending sort puts the dimmest samples first, and their mean becomes the black
		// level.
		allIntensity.Sort();
		for(int i = 0;i < num;i ++){
			blackLevel += allIntensity[i];
		}
		blackLevel /= num;
		for(int i = 0;i < Data.WaveLen.Length;i ++){
			// The int cast truncates, so 12.7 - 2.2 = 10.5 becomes 10; negative results are
			// clamped to 0; the caller's Intensity array is changed in place.
			var newintensity = (int)(Data.Intensity[i] - blackLevel);
			Data.Intensity[i] = newintensity < 0 ? 0 : newintensity;
		}
	}
	//施加变暗
	public static bool DarkenCorrect(ref int PixVal,Point PixPos,Size PicSize,DarkenInfo[] DarkenInfos,SpectrumInfo Spectrum,SpectrumResponse SR){
		{
			// Spectrum is a struct, but Intensity is an array: adjustSpectrum scales a copy of it,
			// so the caller's intensity values stay as they were.
			adjustSpectrum(ref Spectrum,SR);
		}
		// The layout is [wl0, I0, wl1, I1, ...], which is what the native spectrum parameter
		// reads.
		float[] PackedSpectrum = new float[Spectrum.WaveLen.Length * 2];
		for(int i = 0;i < Spectrum.WaveLen.Length;i ++){
			PackedSpectrum[i * 2] = Spectrum.WaveLen[i];
			PackedSpectrum[i * 2 + 1] = Spectrum.Intensity[i];
		}
		float[] PackedDarkenInfos = new float[DarkenInfos.Length * 8];
		for(int i = 0;i < DarkenInfos.Length;i ++){
			PackedDarkenInfos[i * 8] = DarkenInfos[i].Saturation;
			PackedDarkenInfos[i * 8 + 1] = DarkenInfos[i].WaveLen;
			for(int j = 0;j < 6;j ++){
				// Each entry takes 8 floats: saturation, wavelength, then six ratios.
				PackedDarkenInfos[i * 8 + j + 2] = DarkenInfos[i].DarkenRatio6f[j];
			}
		}
		// The native call writes the corrected value back through PixVal; this overload returns
		// true in every case.
		DarkenCorrectPixWithSpectrum(ref PixVal,PixPos.X,PixPos.Y,PicSize.Width,PicSize.Height,PackedDarkenInfos,DarkenInfos.Length,PackedSpectrum,Spectrum.WaveLen.Length);
		return true;
	}
	//施加变暗
	public static bool DarkenCorrect(Bitmap Gray16,DarkenInfo[] DarkenInfos,SpectrumInfo Spectrum,SpectrumResponse SR){
		{
			adjustSpectrum(ref Spectrum,SR);
		}
		// Only 16bpp grayscale is accepted; any other format sets LastError and returns false
		// before any pixel is touched.
		if(Gray16.PixelFormat != PixelFormat.Format16bppGrayScale){
			LastError = "图片不是16位灰度图片";
			return false;
		}
		float[] PackedSpectrum = new float[Spectrum.WaveLen.Length * 2];
		for(int i = 0;i < Spectrum.WaveLen.Length;i ++){
			PackedSpectrum[i * 2] = Spectrum.WaveLen[i];
			PackedSpectrum[i * 2 + 1] = Spectrum.Intensity[i];
		}
		float[] PackedDarkenInfos = new float[DarkenInfos.Length * 8];
		for(int i = 0;i < DarkenInfos.Length;i ++){
			PackedDarkenInfos[i * 8] = DarkenInfos[i].Saturation;
			PackedDarkenInfos[i * 8 + 1] = DarkenInfos[i].WaveLen;
			for(int j = 0;j < 6;j ++){
				PackedDarkenInfos[i * 8 + j + 2] = DarkenInfos[i].DarkenRatio6f[j];
			}
		}
		// ReadWrite lets the native code correct pixels in place; Stride is passed because rows
		// can be padded beyond Width * 2 bytes.
		var data = Gray16.LockBits(new Rectangle(0,0,Gray16.Width,Gray16.Height),ImageLockMode.ReadWrite,Gray16.PixelFormat);
		DarkenCorrectWithSpectrum(data.Scan0,data.Width,data.Stride,data.Height,PackedDarkenInfos,DarkenInfos.Length,PackedSpectrum,Spectrum.WaveLen.Length);
		// UnlockBits commits the modified buffer back to the bitmap.
		Gray16.UnlockBits(data);
		return true;
	}
	//用光谱响应调整光谱
	private static void adjustSpectrum(ref SpectrumInfo Spectrum,SpectrumResponse SR){
		Spectrum.Intensity = (float[])Spectrum.Intensity.Clone();
		for(int i = 0;i < Spectrum.WaveLen.Length;i ++){
			var wl = Spectrum.WaveLen[i];
			// Wavelengths with no efficiency entry keep their raw intensity.
			if(SR.Efficiency.ContainsKey(wl)){
				Spectrum.Intensity[i] *= SR.Efficiency[wl];
			}
		}
	}
	//由彩色相机RGB光谱响应，映射得到灰度相机光谱响应
	public static bool getGraySROfColorCam(SpectrumResponse RedSR,SpectrumResponse GreenSR,SpectrumResponse BlueSR,float[] WhiteBlance,out SpectrumResponse GraySR){
		GraySR = new SpectrumResponse();
		if(WhiteBlance.Length != 3){
			MessageBox.Show("白平衡信息数组长度必须为3");
			return false;
		}
		GraySR.Efficiency = new Dictionary<int, float>();
		// The weights sum to 1; for example, a white balance of {1, 2, 1} gives 0.25, 0.5 and
		// 0.25.
		float rWeight = WhiteBlance[0] / (WhiteBlance[0] + WhiteBlance[1] + WhiteBlance[2]);
		float gWeight = WhiteBlance[1] / (WhiteBlance[0] + WhiteBlance[1] + WhiteBlance[2]);
		float bWeight = WhiteBlance[2] / (WhiteBlance[0] + WhiteBlance[1] + WhiteBlance[2]);
		float maxGray = 0;
		int[] wlarr = RedSR.Efficiency.Keys.ToArray();
		// Only red's keys are iterated, so a wavelength is kept only when all three responses
		// contain it.
		foreach(var wl in wlarr){
			if(RedSR.Efficiency.ContainsKey(wl) && GreenSR.Efficiency.ContainsKey(wl) && BlueSR.Efficiency.ContainsKey(wl)){
				var value = rWeight * RedSR.Efficiency[wl] + gWeight * GreenSR.Efficiency[wl] + bWeight * BlueSR.Efficiency[wl];
				GraySR.Efficiency.Add(wl,value);
			
				if (value > maxGray){
					maxGray = value;
				}
			}
		}
		// Dividing by the peak makes the largest efficiency exactly 1; for example, 0.4 and 0.8
		// become 0.5 and 1.
		foreach(var wl in wlarr){
			if(GraySR.Efficiency.ContainsKey(wl)){
				GraySR.Efficiency[wl] /= maxGray;
			}
		}
		return true;
	}
	//建立照度映射关系
	public static void setPixLuxPairs(PixLux[] PixLuxPairs,float BaseExposure,SpectrumInfo Spectrum,SpectrumResponse SR){
		// The base exposure is stored even when PixLuxPairs is empty, and in that case the native
		// call is skipped.
		m_BaseExposure = BaseExposure;
		if(PixLuxPairs.Length > 0){
			float[] PackedPixLuxPairs = new float[PixLuxPairs.Length * 2];
			for(int i = 0;i < PixLuxPairs.Length;i ++){
				PackedPixLuxPairs[i * 2] = PixLuxPairs[i].PixVal;
				PackedPixLuxPairs[i * 2 + 1] = PixLuxPairs[i].LuxVal;
			}
			float[] PackedSpectrum = new float[Spectrum.WaveLen.Length * 2];
			for(int i = 0;i < Spectrum.WaveLen.Length;i ++){
				PackedSpectrum[i * 2] = Spectrum.WaveLen[i];
				PackedSpectrum[i * 2 + 1] = Spectrum.Intensity[i];
			}
			// The response is passed to the native code separately here, while DarkenCorrect
			// multiplies it into the spectrum beforehand.
			int[] wlarr = SR.Efficiency.Keys.ToArray();
			float[] PackedSR = new float[wlarr.Length * 2];
			for(int i = 0;i < wlarr.Length;i ++){
				int wl = wlarr[i];
				PackedSR[i * 2] = wl;
				PackedSR[i * 2 + 1] = SR.Efficiency[wl];
			}
			setPixLuxPairsWithSpectrumDll(PackedPixLuxPairs,PixLuxPairs.Length,PackedSpectrum,Spectrum.WaveLen.Length,PackedSR,wlarr.Length);
		}
	}
	//建立照度映射关系的灰度相机版本
	public static void setPixLuxPairsForGrayCam(PixLux[] PixLuxPairs,float BaseExposure,SpectrumInfo Spectrum,SpectrumResponse SR){
		setPixLuxPairs(PixLuxPairs,BaseExposure,Spectrum,SR);
	}
	//建立照度映射关系的彩色相机版本，默认将彩色相机RGB响应合并为灰度相机响应
	public static void setPixLuxPairsForColorCam(PixLux[] PixLuxPairs,float BaseExposure,SpectrumInfo Spectrum,SpectrumResponse RedSR,SpectrumResponse GreenSR,SpectrumResponse BlueSR,float[] WhiteBlance){
		SpectrumResponse GraySR;
		// On a bad white balance this returns before m_BaseExposure is set, so the previous base
		// exposure remains.
		if(!getGraySROfColorCam(RedSR,GreenSR,BlueSR,WhiteBlance,out GraySR)){
			return;
		}
		m_BaseExposure = BaseExposure;
		if(PixLuxPairs.Length > 0){
			float[] PackedPixLuxPairs = new float[PixLuxPairs.Length * 2];
			for(int i = 0;i < PixLuxPairs.Length;i ++){
				PackedPixLuxPairs[i * 2] = PixLuxPairs[i].PixVal;
				PackedPixLuxPairs[i * 2+ 1] = PixLuxPairs[i].LuxVal;
			}
			float[] PackedSpectrum = new float[Spectrum.WaveLen.Length * 2];
			for(int i = 0;i < Spectrum.WaveLen.Length;i ++){
				PackedSpectrum[i * 2] = Spectrum.WaveLen[i];
				PackedSpectrum[i * 2 + 1] = Spectrum.Intensity[i];
			}
			int[] wlarr = GraySR.Efficiency.Keys.ToArray();
			float[] PackedSR = new float[wlarr.Length * 2];
			for(int i = 0;i < wlarr.Length;i ++){
				int wl = wlarr[i];
				PackedSR[i * 2] = wl;
				PackedSR[i * 2 + 1] = GraySR.Efficiency[wl];
			}
			setPixLuxPairsWithSpectrumDll(PackedPixLuxPairs,PixLuxPairs.Length,PackedSpectrum,Spectrum.WaveLen.Length,PackedSR,wlarr.Length);
		}
	}
	//调整，当前补偿相机的曝光设置，使得照度数值与建立照度标定时一致。
	static private float m_BaseExposure{get => BrightnessOperation.m_BaseExposure; set => BrightnessOperation.m_BaseExposure = value;}
	public static void adjustLux(ref float Lux,float Exposure){
		// Scales lux linearly by exposure, for example base 10, current 20 and lux 300 give 150.
		Lux = Lux * m_BaseExposure / Exposure;
	}
	//像素到照度的转换
	public static float Pix2Lux(float fPixVal,SpectrumInfo Spectrum){
		// No spectral response is applied here; the spectrum goes to the native code exactly as
		// given.
		float[] PackedSpectrum = new float[Spectrum.WaveLen.Length * 2];
		for(int i = 0;i < Spectrum.WaveLen.Length;i ++){
			PackedSpectrum[i * 2] = Spectrum.WaveLen[i];
			PackedSpectrum[i * 2 + 1] = Spectrum.Intensity[i];
		}
		return Pix2LuxWithSpectrumDll(fPixVal,PackedSpectrum,Spectrum.WaveLen.Length);
	}
	//最后发生的错误
	static public string LastError{get;set;} = "";
};
};
