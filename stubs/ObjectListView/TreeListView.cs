// Small replacement for ObjectListView's TreeListView and OLVColumn (BrightIdeasSoftware, not served):
// a virtual-mode ListView that shows a tree of model objects, each cell read through its column's
// AspectGetter when the row is drawn, children indented under their parent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);
    public delegate bool CanExpandGetterDelegate(object model);
    public delegate IEnumerable ChildrenGetterDelegate(object model);

    public class OLVColumn : ColumnHeader
    {
        public OLVColumn() { }

        public OLVColumn(string title, string aspectName)
        {
            Text = title;
            AspectName = aspectName;
        }

        public string AspectName { get; set; }
        public AspectGetterDelegate AspectGetter { get; set; }
        /// <summary>The column takes the width the other columns leave.</summary>
        public bool FillsFreeSpace { get; set; }

        /// <summary>
        /// With no AspectGetter the cell text is empty, because this stub never reads AspectName,
        /// whereas ObjectListView then reads the model's property named by AspectName.
        /// </summary>
        internal string GetText(object model) => AspectGetter?.Invoke(model)?.ToString() ?? "";
    }

    public class TreeRenderer
    {
        /// <summary>
        /// This pen is never used here, since rows show their depth as leading spaces and a text
        /// arrow; ObjectListView's tree renderer draws the connecting tree lines with it.
        /// </summary>
        public Pen LinePen { get; } = new Pen(Color.Black);
    }

    public class TreeListView : ListView, ISupportInitialize
    {
        readonly List<(object Model, int Depth)> _rows = new List<(object, int)>();
        readonly HashSet<object> _expanded = new HashSet<object>();
        IEnumerable _roots;

        public TreeListView()
        {
            base.VirtualMode = true;
            View = View.Details;
            FullRowSelect = true;
        }

        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();
        public bool CellEditUseWholeCell { get; set; }
        public TreeRenderer TreeColumnRenderer { get; } = new TreeRenderer();
        public CanExpandGetterDelegate CanExpandGetter { get; set; }
        public ChildrenGetterDelegate ChildrenGetter { get; set; }

        /// <summary>Always on: rows are read from the models when drawn.</summary>
        public new bool VirtualMode { get => true; set { } }

        public IEnumerable Roots
        {
            get => _roots;
            set { _roots = value; Rebuild(); }
        }

        public void ExpandAll()
        {
            void Walk(IEnumerable models)
            {
                foreach (var m in models ?? new object[0])
                {
                    if (!CanExpand(m)) continue;
                    _expanded.Add(m);
                    Walk(ChildrenGetter?.Invoke(m));
                }
            }
            Walk(_roots);
            Rebuild();
        }

        bool CanExpand(object model) => CanExpandGetter?.Invoke(model) == true;

        void Rebuild()
        {
            _rows.Clear();
            void Add(IEnumerable models, int depth)
            {
                foreach (var m in models ?? new object[0])
                {
                    _rows.Add((m, depth));
                    if (_expanded.Contains(m) && CanExpand(m)) Add(ChildrenGetter?.Invoke(m), depth + 1);
                }
            }
            Add(_roots, 0);
            VirtualListSize = _rows.Count;
            Invalidate();
        }

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            var (model, depth) = _rows[e.ItemIndex];
            var columns = Columns.OfType<OLVColumn>().ToArray();
            var texts = columns.Select((c, i) => (i == 0 ? new string(' ', depth * 3) + (CanExpand(model) ? (_expanded.Contains(model) ? "▾ " : "▸ ") : "") : "") + c.GetText(model)).ToArray();
            e.Item = new ListViewItem(texts.Length > 0 ? texts : new[] { "" }) { Tag = model };
            base.OnRetrieveVirtualItem(e);
        }

        /// <summary>A double click on a row opens or closes it.</summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            var hit = HitTest(e.Location).Item;
            if (hit != null && CanExpand(_rows[hit.Index].Model))
            {
                var model = _rows[hit.Index].Model;
                if (!_expanded.Remove(model)) _expanded.Add(model);
                Rebuild();
            }
            base.OnMouseDoubleClick(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Only the first column with FillsFreeSpace set is widened, to at least 30 pixels,
            // whereas ObjectListView shares the free width among all such columns.
            var fill = Columns.OfType<OLVColumn>().FirstOrDefault(c => c.FillsFreeSpace);
            if (fill != null)
                fill.Width = Math.Max(30, ClientSize.Width - Columns.Cast<ColumnHeader>().Where(c => c != fill).Sum(c => c.Width));
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
