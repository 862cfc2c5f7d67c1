// Stand-in for the host (AutoCAD Map 3D) .NET API: the editor (Autodesk.AutoCAD.EditorInput): point
// prompts and jigs answered from the document's input tokens, SelectAll with DXF filters, the implied
// (pickfirst) selection, PointMonitor, messages and screen updates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }
    public enum SamplerStatus { OK = 0, NoChange = 1, Cancel = 2 }
    [Flags]
    public enum UserInputControls
    {
        Default = 0, NoZeroResponseAccepted = 1, NoNegativeResponseAccepted = 2, DoNotEchoCancelForCtrlC = 4, DoNotUpdateLastPoint = 8,
        NoDwgLimitsChecking = 16, NullResponseAccepted = 32, AcceptOtherInputString = 64, GovernedByOrthoMode = 128, GovernedByUCSDetect = 256,
        NoZDirectionOrtho = 512, UseBasePointElevation = 1024, Accept3dCoordinates = 2048, AcceptMouseUpAsPoint = 4096,
        AnyBlankTerminatesInput = 8192, InitialBlankTerminatesInput = 16384
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string s) { Status = status; StringResult = s; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status, null) { Value = value; }
        public Point3d Value { get; }
    }

    public class SelectionSet : IEnumerable
    {
        private readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public int Count => ids.Length;
        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
        public IEnumerator GetEnumerator() => ids.GetEnumerator();
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class SelectionFilter
    {
        public SelectionFilter(TypedValue[] values) { Values = values ?? new TypedValue[0]; }
        internal TypedValue[] Values { get; }
        public TypedValue[] GetFilter() => (TypedValue[])Values.Clone();
    }

    public class PromptOptions
    {
        public PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public bool AppendKeywordsToMessage { get; set; }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public bool AllowNone { get; set; }
        public bool UseDashedLine { get; set; }
    }

    public class JigPromptOptions : PromptOptions
    {
        public JigPromptOptions(string message) : base(message) { }
        public UserInputControls UserInputControls { get; set; }
    }

    public class JigPromptPointOptions : JigPromptOptions
    {
        public JigPromptPointOptions() : base("") { }
        public JigPromptPointOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    /// <summary>Answers the jig's acquisitions with the point being dragged to.</summary>
    public class JigPrompts
    {
        private readonly Point3d point;
        internal JigPrompts(Point3d point) { this.point = point; }
        public PromptPointResult AcquirePoint(JigPromptPointOptions options) => new PromptPointResult(PromptStatus.OK, point);
        public PromptPointResult AcquirePoint(string message) => new PromptPointResult(PromptStatus.OK, point);
    }

    public abstract class Jig
    {
        protected abstract SamplerStatus Sampler(JigPrompts prompts);
        internal SamplerStatus CallSampler(JigPrompts p) => Sampler(p);
        internal abstract bool CallUpdate();
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { Entity = entity; }
        protected Entity Entity { get; }
        internal Entity JigEntity => Entity;
        protected abstract bool Update();
        internal override bool CallUpdate() => Update();
    }

    public class InputPointContext
    {
        internal InputPointContext(Point3d p) { ComputedPoint = p; RawPoint = p; }
        public Point3d ComputedPoint { get; }
        public Point3d RawPoint { get; }
    }

    public class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(Point3d p) { Context = new InputPointContext(p); }
        public InputPointContext Context { get; }
        public void AppendToolTipText(string text) { }
    }
    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public class Editor
    {
        internal Editor(Document doc) { Document = doc; }
        public Document Document { get; }
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;
        public bool IsQuiescent => Standin.Engine.ActiveCommand == null;
        public event PointMonitorEventHandler PointMonitor;
        internal void RaisePointMonitor(Point3d p) => Standin.CadHost.Raise(PointMonitor, this, new PointMonitorEventArgs(p));

        public void WriteMessage(string message) => Standin.CadHost.Write(message);
        public void WriteMessage(string format, params object[] args) => Standin.CadHost.Write(string.Format(format, args));
        /// <summary>Repaints the drawing view (ignored while it is painting).</summary>
        public void UpdateScreen() => Standin.CadHost.Invalidate();
        public void Regen() => Standin.CadHost.Invalidate();

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));

        /// <summary>Waits for the next input token: a point answers OK, "\x03" cancels, anything else re-prompts.</summary>
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                var t = Standin.Engine.WaitToken(options.Message, true);
                if (t.Cancel) return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
                if (Standin.Engine.TryPoint(t.Text, out Point3d p)) return new PromptPointResult(PromptStatus.OK, p);
                if (options.AllowNone && t.Text == ";") return new PromptPointResult(PromptStatus.None, Point3d.Origin);
                Standin.CadHost.Write("Invalid point.");
            }
        }

        /// <summary>The next point token is where the cursor is dragged to: the jig samples and updates
        /// there, then the button is released (PreTranslateMessage with WM_LBUTTONUP); a "\x03" then waiting
        /// in the input is taken and the drag is cancelled, otherwise it is OK.</summary>
        public PromptResult Drag(Jig jig)
        {
            Standin.Engine.DraggingJig = jig;
            try
            {
                while (true)
                {
                    var t = Standin.Engine.WaitToken("Drag:", true);
                    if (t.Cancel) return new PromptResult(PromptStatus.Cancel, null);
                    if (!Standin.Engine.TryPoint(t.Text, out Point3d p)) { Standin.CadHost.Write("Invalid point."); continue; }
                    SamplerStatus s = jig.CallSampler(new JigPrompts(p));
                    if (s == SamplerStatus.Cancel) return new PromptResult(PromptStatus.Cancel, null);
                    jig.CallUpdate();
                    Standin.CadHost.Invalidate();
                    Standin.CadHost.RaisePreTranslate(Standin.Msg.WM_LBUTTONUP, p);
                    return Standin.Engine.TakeCancel(Document)
                        ? new PromptResult(PromptStatus.Cancel, null)
                        : new PromptResult(PromptStatus.OK, null);
                }
            }
            finally { Standin.Engine.DraggingJig = null; }
        }

        public PromptSelectionResult SelectAll() => SelectAll(null);

        /// <summary>Group code 0 (DXF names, comma list) and 8 (layer names, comma list) are honoured,
        /// case-insensitively; any other code matches nothing. No match: Status Error.</summary>
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            IEnumerable<Entity> ents = Document.Database.Entities;
            foreach (TypedValue tv in filter?.Values ?? new TypedValue[0])
            {
                string[] names = (Convert.ToString(tv.Value) ?? "").Split(',').Select(x => x.Trim()).ToArray();
                if (tv.TypeCode == 0) ents = ents.Where(e => names.Any(n => n == "*" || string.Equals(n, e.GetRXClass().DxfName, StringComparison.OrdinalIgnoreCase)));
                else if (tv.TypeCode == 8) ents = ents.Where(e => names.Any(n => n == "*" || string.Equals(n, e.Layer, StringComparison.OrdinalIgnoreCase)));
                else ents = Enumerable.Empty<Entity>();
            }
            ObjectId[] ids = ents.Select(e => e.ObjectId).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        /// <summary>The pickfirst set (entities clicked in the view, or set by SetImpliedSelection).</summary>
        public PromptSelectionResult SelectImplied()
        {
            ObjectId[] ids = Document.Implied.Where(id => id.IsValid && !id.IsErased).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        public void SetImpliedSelection(ObjectId[] ids)
        {
            Document.Implied.Clear();
            if (ids != null) Document.Implied.AddRange(ids);
            Standin.CadHost.Invalidate();
        }
        public void SetImpliedSelection(SelectionSet set) => SetImpliedSelection(set?.GetObjectIds());
    }
}
