/*
 * Holds one glow region's data, a name plus width, height, center point and glow area, for editing
 * in a property grid and producing deep copies. Each of those property setters returns early when
 * the new value equals the stored one, so PropertyChanged fires only on a real change. Category
 * and DisplayName attributes group and label the properties, and Type is a fixed read-only label.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using SysaLix.Cocoa;
using SysaLix.Cocoa.Utility;
using SysaLix.Cocoa.Vision;

namespace KeyboardBacklight.Material
{
    /// <summary>
    /// The debugger shows each item as its Name followed by its fixed Type label.
    /// </summary>
    [DebuggerDisplay("{Name} {Type}")]
    class GlowItem : IRectData, IDeepCopy, INotifyPropertyChanged
    {
        /// <summary>
        /// Browsable(false) hides the Id from the property grid, and setting it raises no change
        /// notification.
        /// </summary>
        [Browsable(false)]
        public Guid Id { get; set; }

        private float _printSize;
        private PointF _center;
        private float _height;
        private float _width;
        private string _name;

        [Category("A - Generic")]
        [DisplayName("ROI类型")]
        public string Type => "发光区";

        [Category("A - Generic")]
        [DisplayName("名称")]
        public string Name
        {
            get { return _name; }
            set
            {
                // The early return skips the event when the value is unchanged, so listeners are
                // not refreshed needlessly.
                if (value == _name)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        [Category("B - ROI")]
        [DisplayName("宽度")]
        public float Width
        {
            get { return _width; }
            set
            {
                if (value.Equals(_width))
                    return;
                _width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        [Category("B - ROI")]
        [DisplayName("高度")]
        public float Height
        {
            get { return _height; }
            set
            {
                if (value.Equals(_height))
                    return;
                _height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        [Category("B - ROI")]
        [DisplayName("中心位置")]
        public PointF Center
        {
            get { return _center; }
            set
            {
                // Center is boxed and compared with Equals, so a point with the same X and Y
                // counts as unchanged and raises no event.
                if (value.Equals((object) _center))
                    return;
                _center = value;
                OnPropertyChanged(nameof(Center));
            }
        }

        [Category("B - ROI")]
        [DisplayName("发光面积")]
        public float PrintSize
        {
            get { return _printSize; }
            set
            {
                if (value.Equals(_printSize))
                    return;
                _printSize = value;
                OnPropertyChanged(nameof(PrintSize));
            }
        }

        /// <summary>
        /// GlowType is an auto-property, so changing it raises no PropertyChanged.
        /// </summary>
        public GlowType GlowType { get; set; }

        /// <summary>
        /// The copy is returned as object to fit IDeepCopy, so callers cast it back to GlowItem.
        /// </summary>
        public object DeepCopy()
        {
            return this.JsonClone<GlowItem>();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
