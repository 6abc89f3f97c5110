using System;
using System.Linq;
using SysaLix.Cocoa.SDK;
using SysaLix.Common;
using KeyboardBacklight.Material;
using KeyboardBacklight.Material.Models;
using KeyboardBacklight.Modules;

namespace KeyboardBacklight
{
    class TrayContext
    {
        readonly KeyboardBacklightApp _app;
        readonly DesignerContext _context;
        ILuxMeterService _service;
        string _serialNumber;

        public DesignerContext Context { get => _context; }

        public void SetSerialNumber(string value = default)
        {
            this._serialNumber = value;
        }

        public string GetSerialNumber()
        {
            return this._serialNumber;
        }

        public KeyboardBacklightTrayItem TrayItem { get; private set; }
        public string MaterialName { get; private set; }

        public TrayContext(KeyboardBacklightApp app)
        {
            _context = new DesignerContext(app);
            _app = app;
            _app.MaterialChanged += OnMaterialChanged;
          
        }

        private void OnMaterialChanged(object sender, EventArgs e)
        {
            var result = _app.GetLuxMeterService();

            _service = result.Data;
            if (!result.Success) _app.Host.OutputMessage(result.Message, MessageLevel.Warning);
            if (_app.CurrentMaterial is BrightnessMaterial material)
            {
                MaterialName = material.Name;
                _context.Build(material);
                _context.ClearResult();
                _service?.ReloadCalibration();
                OnRebuild?.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler OnRebuild;

        public Func<KeyboardBacklightTrayItem, IActionResult> LoadImageFunc { get; set; }

        public IActionResult<KeyboardBacklightTrayItem> StartInspect(int trayIndex)
        {
            KeyboardBacklightTrayItem item = new KeyboardBacklightTrayItem(_context.DetectItems.Length, false)
            {
                InTrayTime = DateTime.Now,
                TrayIndex = trayIndex,
                SerialNumber = _serialNumber,
                SingleRun = false
            };

            this.TrayItem = item;

            if (_app.AppConfig.ForceInputBarcode)
            {
                var sn = _serialNumber ?? ""; ;

                if (_app.AppConfig.ForceInputBarcode && string.IsNullOrWhiteSpace(sn))
                {
                    return new ActionResult<KeyboardBacklightTrayItem>(-1, "未扫码") { Data = item };
                }
#if !DEBUG
               
                if (_app.AppConfig.BarcodeMinLen != null && sn.Length < _app.AppConfig.BarcodeMinLen)
                {
                    return new ActionResult<KeyboardBacklightTrayItem>(-1, $"SN码长度小于限制{_app.AppConfig.BarcodeMinLen}") { Data = item };
                }

                if (_app.AppConfig.BarcodeMaxLen != null && sn.Length > _app.AppConfig.BarcodeMaxLen)
                {
                    return new ActionResult<KeyboardBacklightTrayItem>(-1, $"SN码长度大于限制{_app.AppConfig.BarcodeMaxLen}") { Data = item };
                }

                if (_app.AppConfig.BarcodeFixedLen != null && sn.Length != _app.AppConfig.BarcodeFixedLen)
                {
                    return new ActionResult<KeyboardBacklightTrayItem>(-1, $"SN码需要长度为{_app.AppConfig.BarcodeFixedLen}") { Data = item };
                }
#endif
            }

            _serialNumber = default;

            _app.Host.OutputMessage($"QrCode->" + item.SerialNumber, SysaLix.Cocoa.SDK.MessageLevel.Info);

            var camService = _app.GetLuxMeterCameraService();
            if (!camService.Success)
            {
                return new ActionResult<KeyboardBacklightTrayItem>(camService.Code, camService.Message) { Data = item };
            }

            var spectrumService = _app.GetSpectrumService(false);
            if (!spectrumService.Success)
            {
                return new ActionResult<KeyboardBacklightTrayItem>(spectrumService.Code, spectrumService.Message) { Data = item };
            }

            var fetcher = camService.Data;
            var spectrum = spectrumService.Data;

            var keyboardLight = _app.GetKeyboardLight(_context.KeyboardLightCtrl);
            if (!string.IsNullOrWhiteSpace(_context.KeyboardLightCtrl) && keyboardLight == null)
            {
                return new ActionResult<KeyboardBacklightTrayItem>(-1, "无法获取背光控制组件");
            }

            if (keyboardLight != null)
            {
                var prepareResult = keyboardLight.BeforeStartInspection(trayIndex);
                if (!prepareResult.Success)
                {
                    return new ActionResult<KeyboardBacklightTrayItem>(
                        prepareResult.Code,
                        prepareResult.Message ?? "未知异常")
                    { Data = item };
                }
            }

            item.ResultType = ResultType.Error;

            _context.ClearResult();

            foreach (var det in _context.DetectItems)
            {
                var index = det.Index;
                item.LayerItems[index].Enabled = det.Enabled;

                if (det.Enabled)
                {
                    if (keyboardLight != null)
                    {
                     

                        _app.Host.OutputMessage("SetLight");
                        //切换到产品通道
                        var r1 = keyboardLight.SetLight(trayIndex, det.Item.Light, KeyboardLightEnv.Inspection,item.SerialNumber);
                        if (!r1.Success)
                        {
                            return new ActionResult<KeyboardBacklightTrayItem>(
                                r1.Code, "切换产品背光失败：" + (r1.Message ?? "未知异常"))
                            { Data = item };
                        }
                    }


                    var attemptCount = (keyboardLight?.AutoTuneTimes ?? 0) + 1;
                    try
                    {
                        for (int x = 0; x < attemptCount; x++)
                        {
                            _app.Host.OutputMessage($"拍摄图像");
                            var r0 = fetcher.FetchImage(det.Exposure, det.Item.SpectrumWaveData);
                            if (!r0.Success)
                            {
                                return new ActionResult<KeyboardBacklightTrayItem>(
                                    r0.Code, "取图失败：" + (r0.Message ?? "未知异常"))
                                { Data = item };
                            }

                            item.LayerItems[index].ImagePack = r0.Data;
                            item.LayerItems[index].Exposure = det.Exposure;

                            if (_context.EnableCIExy)
                            {//启用光谱取图
                                var spectrumImage = spectrum.GetValue(det.Item.SpectrumExposure, det.Item.SpectrumBlackLevel);
                                if (!spectrumImage.Success)
                                {
                                    return new ActionResult<KeyboardBacklightTrayItem>(spectrumImage.Code, spectrumImage.Message) { Data = item };
                                }
                                item.LayerItems[index].WaveData = spectrumImage.Data;
                            }
                            else
                            {
                                item.LayerItems[index].WaveData = det.Item.SpectrumWaveData;
                            }

                            if (keyboardLight != null && det.Item.EnableCurrentReader)
                            {
                                var curr = keyboardLight.GetCurrent(trayIndex);
                                if (curr >= 0)
                                {
                                    _app.Host.OutputMessage($"读取电流值：{curr:F0} mA", SysaLix.Cocoa.SDK.MessageLevel.Info);
                                }
                                else
                                {
                                    _app.Host.OutputMessage($"读取电流值失败", SysaLix.Cocoa.SDK.MessageLevel.Error);
                                }

                                item.LayerItems[index].Current = curr;
                            }


                            _app.Host.OutputMessage("开始检测");
                            //开始检测
                            var r1 = _context.StartInspection(_service, item, index);
                            if (!r1.Success)
                            {
                                _app.Host.OutputMessage(r1.Message, MessageLevel.Error);
                                item.LayerItems[index].Result = ResultType.Error;
                                break;
                            }
                            else
                            {
                                if (keyboardLight != null)
                                {
                                    _app.Host.OutputMessage($"检测结果->Layer_{index}->{item.LayerItems[index].Result}", MessageLevel.Info);
                                    var r2 = keyboardLight.ReportResult(item.LayerItems[index].Result, item);
                                    if (r2.Code == 204)
                                    { //中止绘点命令
                                        break;
                                    }
                                    else if (r2.Code == -1)
                                    {
                                        break;
                                    }
                                }
                                //选择新位置继续测试
                                if (item.LayerItems[index].Result != ResultType.NG_Material)
                                {
                                    break;
                                }
                                else
                                {
                                    if (x + 1 == attemptCount)
                                    {
                                        break;
                                    }

                                    if (x + 1 > 5)
                                    { //不达标达到一定次数将退出测试
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (keyboardLight != null)
                        {
                            keyboardLight.Stop(item.TrayIndex);
                        }
                    }
                }
            }

            var layerResults = item.LayerItems.Where(d => d.Enabled).Select(d => d.Result).ToArray();

            if (layerResults.Any(d => d == ResultType.Error))
            {
                item.ResultType = ResultType.Error;
            }
            else if (layerResults.Any(d => d == ResultType.NG_Material))
            {
                item.ResultType = ResultType.NG_Material;
            }
            else if (layerResults.All(d => d == ResultType.OK))
            {
                item.ResultType = ResultType.OK;
            }
            else
            {
                item.ResultType = ResultType.NG_Product;
            }

            return new ActionResult<KeyboardBacklightTrayItem>(item);
        }

        public IActionResult<KeyboardBacklightTrayItem> StartInspectSingleRun(bool localMode, int trayIndex)
        {
            KeyboardBacklightTrayItem item = new KeyboardBacklightTrayItem(_context.DetectItems.Length, localMode)
            {
                InTrayTime = DateTime.Now,
                TrayIndex = trayIndex,
                SerialNumber = _serialNumber,
                SingleRun = true
            };

            this.TrayItem = item;


            _serialNumber = default;

            if (localMode)
            {

                foreach (var detectItem in _context.DetectItems)
                {
                    var layerIndex = detectItem.Index;
                    item.LayerItems[layerIndex].Enabled = detectItem.Enabled;

                    if (detectItem.Enabled)
                    {
                        item.LayerItems[layerIndex].Exposure = _context.DetectItems[layerIndex].Exposure;

                        item.LayerItems[layerIndex].WaveData = _context.DetectItems[layerIndex].Item.SpectrumWaveData;
                    }
                }

                if (LoadImageFunc != null)
                {

                    var r0 = LoadImageFunc(item);
                    if (!r0.Success)
                    {
                        return new ActionResult<KeyboardBacklightTrayItem>(r0.Code, r0.Message)
                        { Data = item };
                    }
                }

                foreach (var detectItem in _context.DetectItems.Where(d => d.Enabled))
                {
                    var r1 = _context.StartInspection(_service, item, detectItem.Index);
                    if (!r1.Success)
                    {
                        item.LayerItems[detectItem.Index].Result = ResultType.Error;
                    }
                }

                var localLayerResults = item.LayerItems.Where(d => d.Enabled).Select(d => d.Result).ToArray();

                if (localLayerResults.Any(d => d == ResultType.Error))
                {
                    item.ResultType = ResultType.Error;
                }
                else if (localLayerResults.Any(d => d == ResultType.NG_Material))
                {
                    item.ResultType = ResultType.NG_Material;
                }
                else if (localLayerResults.All(d => d == ResultType.OK))
                {
                    item.ResultType = ResultType.OK;
                }
                else
                {
                    item.ResultType = ResultType.NG_Product;
                }

                return new ActionResult<KeyboardBacklightTrayItem>(item);
            }

            var camService = _app.GetLuxMeterCameraService();
            if (!camService.Success)
            {
                return new ActionResult<KeyboardBacklightTrayItem>(camService.Code, camService.Message) { Data = item };
            }

            var spectrumService = _app.GetSpectrumService(false);
            if (!spectrumService.Success)
            {
                return new ActionResult<KeyboardBacklightTrayItem>(spectrumService.Code, spectrumService.Message) { Data = item };
            }

            var fetcher = camService.Data;
            var spectrum = spectrumService.Data;

            var keyboardLight = _app.GetKeyboardLight(_context.KeyboardLightCtrl);
            if (!string.IsNullOrWhiteSpace(_context.KeyboardLightCtrl) && keyboardLight == null)
            {
                return new ActionResult<KeyboardBacklightTrayItem>(-1, "无法获取背光控制组件");
            }

            item.ResultType = ResultType.OK;
            _context.ClearResult();

            foreach (var det in _context.DetectItems)
            {
                var index = det.Index;

                item.LayerItems[index].Enabled = det.Enabled;

                if (det.Enabled)
                {
                    if (keyboardLight != null)
                    {
                        //切换到产品通道
                        var r1 = keyboardLight.SetLight(trayIndex, det.Item.Light, KeyboardLightEnv.Inspection, item.SerialNumber);
                        if (!r1.Success)
                        {
                            return new ActionResult<KeyboardBacklightTrayItem>(
                                r1.Code, "切换产品背光失败：" + (r1.Message ?? "未知异常"))
                            { Data = item };
                        }
                    }

                    var r0 = fetcher.FetchImage(det.Exposure, det.Item.SpectrumWaveData);
                    if (!r0.Success)
                    {
                        return new ActionResult<KeyboardBacklightTrayItem>(
                            r0.Code, "取图失败：" + (r0.Message ?? "未知异常"))
                        { Data = item };
                    }

                    item.LayerItems[index].ImagePack = r0.Data;
                    item.LayerItems[index].Exposure = det.Exposure;

                    if (_context.EnableCIExy)
                    {//启用光谱取图
                        var spectrumImage = spectrum.GetValue(det.Item.SpectrumExposure, det.Item.SpectrumBlackLevel);
                        if (!spectrumImage.Success)
                        {
                            return new ActionResult<KeyboardBacklightTrayItem>(spectrumImage.Code, spectrumImage.Message) { Data = item };
                        }
                        item.LayerItems[index].WaveData = spectrumImage.Data;
                    }
                    else
                    {
                        item.LayerItems[index].WaveData = det.Item.SpectrumWaveData;
                    }

                    if (keyboardLight != null && det.Item.EnableCurrentReader)
                    {
                        var curr = keyboardLight.GetCurrent(trayIndex);
                        if (curr >= 0)
                        {
                            _app.Host.OutputMessage($"读取电流值：{curr:F0} mA", SysaLix.Cocoa.SDK.MessageLevel.Info);
                        }
                        else
                        {
                            _app.Host.OutputMessage($"读取电流值失败", SysaLix.Cocoa.SDK.MessageLevel.Error);
                        }

                        item.LayerItems[index].Current = curr;
                    }

                    //开始检测
                    var r2 = _context.StartInspection(_service, item, index);
                    if (!r2.Success)
                    {
                        item.LayerItems[index].Result = ResultType.Error;
                        break;
                    }
                }
            }

            var layerResults = item.LayerItems.Where(d => d.Enabled).Select(d => d.Result).ToArray();

            if (layerResults.Any(d => d == ResultType.Error))
            {
                item.ResultType = ResultType.Error;
            }
            else if (layerResults.Any(d => d == ResultType.NG_Material))
            {
                item.ResultType = ResultType.NG_Material;
            }
            else if (layerResults.All(d => d == ResultType.OK))
            {
                item.ResultType = ResultType.OK;
            }
            else
            {
                item.ResultType = ResultType.NG_Product;
            }

            return new ActionResult<KeyboardBacklightTrayItem>(item);
        }

        public void Clear()
        {
            TrayItem?.Dispose();
            TrayItem = null;
        }
    }
}
