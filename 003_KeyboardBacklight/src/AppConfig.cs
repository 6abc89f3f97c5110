/*
 * Application settings held by the host's IObjectStorage under one key. The constructor fills this
 * object from storage and Save writes it back. The Category and DisplayName attributes group and
 * label the properties in a PropertyGrid, where FormHardwareConfig edits a JSON clone of it.
 */
using System.ComponentModel;
using SysaLix.Cocoa.SDK;

namespace KeyboardBacklight
{
    public enum SaveImageFormat
    {
        Jpeg,
        Raw
    }

    /// <summary>
    /// The app's settings, kept in the host's object storage under "AppConfig".
    /// </summary>
    public class AppConfig
    {
        private const string StorageKey = "AppConfig";
        private readonly IObjectStorage _storage;

        public AppConfig(IObjectStorage storage)
        {
            _storage = storage;
            // Property initializers run before this body, so values from storage are applied over
            // the defaults. With a null storage the defaults stay.
            _storage?.Populate(StorageKey, this);
        }

        public void Save()
        {
            // Requires the non-null storage given to the constructor.
            _storage.Save(StorageKey, this);
        }

        [Category("A - 设备")]
        [DisplayName("像素尺寸(mm)")]
        public float PixelSize { get; set; } = 0.1f;

        [Category("A - 设备")]
        [DisplayName("机台编号")]
        public string MachineNo { get; set; }

        [Category("B - 数据输出")]
        [DisplayName("CSV路径")]
        public string CsvPath { get; set; }

        [Category("B - 数据输出")]
        [DisplayName("CSV路径2")]
        public string CsvPath2 { get; set; }

        [Category("C - 图像输出")]
        [DisplayName("存图路径")]
        public string ImageWritePath { get; set; }

        [Category("C - 图像输出")]
        [DisplayName("按OK/NG分文件夹")]
        public bool EnableImageOKNGFolder { get; set; }

        [Category("C - 图像输出")]
        [DisplayName("保存OK渲染图")]
        public bool EnableSaveImagePassed { get; set; }

        /// <summary>
        /// The only image-saving option that is on by default: rendered NG images.
        /// </summary>
        [Category("C - 图像输出")]
        [DisplayName("保存NG渲染图")]
        public bool EnableSaveImageFailed { get; set; } = true;

        [Category("C - 图像输出")]
        [DisplayName("保存OK原图")]
        public bool EnableSaveImagePassedRaw { get; set; }

        [Category("C - 图像输出")]
        [DisplayName("保存NG原图")]
        public bool EnableSaveImageFailedRaw { get; set; }

        [Category("C - 图像输出")]
        [DisplayName("原图格式")]
        public SaveImageFormat SaveImageFormat { get; set; } = SaveImageFormat.Jpeg;

        [Category("D - 检测")]
        [DisplayName("启用CIExy")]
        public bool EnableCIExy { get; set; }

        [Category("E - 条码")]
        [DisplayName("强制扫码")]
        public bool ForceInputBarcode { get; set; }

        /// <summary>
        /// The three barcode lengths are nullable, so an unset length is stored as null rather than
        /// 0.
        /// </summary>
        [Category("E - 条码")]
        [DisplayName("条码最小长度")]
        public int? BarcodeMinLen { get; set; }

        [Category("E - 条码")]
        [DisplayName("条码最大长度")]
        public int? BarcodeMaxLen { get; set; }

        [Category("E - 条码")]
        [DisplayName("条码固定长度")]
        public int? BarcodeFixedLen { get; set; }
    }
}
