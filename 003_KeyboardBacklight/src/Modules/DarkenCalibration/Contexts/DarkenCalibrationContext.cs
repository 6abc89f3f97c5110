/*
 * Splits a calibration image into viewing regions and keeps one DarkenContextItem per region.
 * Build adds a center region first, then a Rows × Columns grid in row-major order. Each item's
 * index is its position in the list, and child items later use that index to pick their
 * per-position data. Hit-testing and ROI creation both work over the same list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using KeyboardBacklight.Modules.DarkenCalibration.DataObjects;
using KeyboardBacklight.Modules.DarkenCalibration.Views;
using KeyboardBacklight.Modules.DarkenCalibration.Views.VisionObjects;
using KeyboardBacklight.Modules.DarkenCorrect;
using KeyboardBacklight.Modules.DarkenCorrect.Common;
using SysaLix.EasyCanvas;

namespace KeyboardBacklight.Modules.DarkenCalibration.Contexts
{
    public sealed class DarkenCalibrationContext
    {
        private readonly List<DarkenContextItem> _items = new List<DarkenContextItem>();

        public IReadOnlyList<DarkenContextItem> Items => _items;

        public CalibrationData CalibrationData { get; }

        private DarkenCalibrationContext(CalibrationData calibrationData)
        {
            CalibrationData = calibrationData;
        }

        public RoiObject[] GetRoiObjects(DisplaySetting setting)
        {
            // Wraps every item, center included, in a display object using the given setting.
            return _items.Select<DarkenContextItem, RoiObject>(d => new DarkenContextItemObject(d, setting)).ToArray();
        }

        public static DarkenCalibrationContext Build(CalibrationData data, DarkenConfig config)
        {
            // Each grid cell is image size divided by the column or row count. The region drawn
            // inside it is that cell scaled by CellScale. For a 1000×800 image with the 4×4
            // defaults, cells are 250×200 and regions are 112.5×90.
            var size = data.ImageSize;
            var blockWidth = size.Width / (float)config.Columns;
            var blockHeight = size.Height / (float)config.Rows;
            var blockRealWidth = blockWidth * config.CellScale;
            var blockRealHeight = blockHeight * config.CellScale;
            var context = new DarkenCalibrationContext(data);
            var index = 0;
            var centerLocation = new PointF(size.Width / 2f, size.Height / 2f);
            // The center region always gets index 0, so the grid indices run from 1 to Rows ×
            // Columns, giving 17 items with the defaults.
            context._items.Add(new DarkenContextItem(context, index++, centerLocation, blockRealWidth, blockRealHeight, true));

            for (int i = 0; i < config.Rows; i++)
            {
                for (int j = 0; j < config.Columns; j++)
                {
                    // Cell centers sit half a cell in from the cell's corner. The first cell is
                    // centered at (125,100) in the example above.
                    var location = new PointF(blockWidth * j + blockWidth / 2f, blockHeight * i + blockHeight / 2f);
                    context._items.Add(new DarkenContextItem(context, index++, location, blockRealWidth, blockRealHeight, false));
                }
            }

            return context;
        }

        /// <summary>
        /// 根据点的坐标获取视野项
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public DarkenContextItem GetItemByPos(Point point)
        {
            // Returns the first region that contains the point, or null if none does. Because the
            // center item comes first, it wins wherever it overlaps a grid region.
            return Items.FirstOrDefault(d => d.ContainsPoint(point));
        }
    }
}
