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
    public enum PromptStatus { OK = 5100, Cancel = -5002, Error = -5001 }
    public enum SamplerStatus { OK = 0, NoChange = 1, Cancel = 2 }
    /// <summary>Stored only: the stand-in's jig takes the dragged point as it is.</summary>
    [Flags]
    public enum UserInputControls
    {
        NullResponseAccepted = 32, GovernedByOrthoMode = 128, GovernedByUCSDetect = 256, UseBasePointElevation = 1024,
        Accept3dCoordinates = 2048, AnyBlankTerminatesInput = 8192, InitialBlankTerminatesInput = 16384
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status) { Status = status; }
        public PromptStatus Status { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status) { Value = value; }
        public Point3d Value { get; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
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
    }

    public class JigPromptPointOptions
    {
        public JigPromptPointOptions(string message) { }
        public UserInputControls UserInputControls { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    /// <summary>Answers the jig's acquisitions with the point being dragged to.</summary>
    public class JigPrompts
    {
        private readonly Point3d point;
        internal JigPrompts(Point3d point) { this.point = point; }
        public PromptPointResult AcquirePoint(JigPromptPointOptions options) => new PromptPointResult(PromptStatus.OK, point);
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

    /// <summary>The plug-in reads nothing from it: the stand-in passes no cursor context.</summary>
    public class PointMonitorEventArgs : EventArgs { }
    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public class Editor
    {
        internal Editor(Document doc) { Document = doc; }
        public Document Document { get; }
        public Matrix3d CurrentUserCoordinateSystem { get; } = Matrix3d.Identity;
        public event PointMonitorEventHandler PointMonitor;
        internal void RaisePointMonitor() => Standin.CadHost.Raise(PointMonitor, this, new PointMonitorEventArgs());

        /// <summary>Repaints the drawing view (ignored while it is painting).</summary>
        public void UpdateScreen() => Standin.CadHost.Invalidate();

        /// <summary>Waits for the next input token: a point answers OK, "\x03" cancels, anything else re-prompts.</summary>
        public PromptPointResult GetPoint(string message)
        {
            while (true)
            {
                var t = Standin.Engine.WaitToken(message, true);
                if (t.Cancel) return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
                if (Standin.Engine.TryPoint(t.Text, out Point3d p)) return new PromptPointResult(PromptStatus.OK, p);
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
                    if (t.Cancel) return new PromptResult(PromptStatus.Cancel);
                    if (!Standin.Engine.TryPoint(t.Text, out Point3d p)) { Standin.CadHost.Write("Invalid point."); continue; }
                    if (jig.CallSampler(new JigPrompts(p)) == SamplerStatus.Cancel) return new PromptResult(PromptStatus.Cancel);
                    jig.CallUpdate();
                    Standin.CadHost.Invalidate();
                    Standin.CadHost.RaisePreTranslate(Standin.Msg.WM_LBUTTONUP);
                    return new PromptResult(Standin.Engine.TakeCancel(Document) ? PromptStatus.Cancel : PromptStatus.OK);
                }
            }
            finally { Standin.Engine.DraggingJig = null; }
        }

        /// <summary>Group code 0 (DXF names, comma list) and 8 (layer names, comma list) are honoured,
        /// case-insensitively; any other code matches nothing. No match: Status Error.</summary>
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            IEnumerable<Entity> ents = Document.Database.Entities;
            foreach (TypedValue tv in filter.Values)
            {
                string[] names = (Convert.ToString(tv.Value) ?? "").Split(',').Select(x => x.Trim()).ToArray();
                if (tv.TypeCode == 0) ents = ents.Where(e => names.Any(n => n == "*" || string.Equals(n, e.GetRXClass().DxfName, StringComparison.OrdinalIgnoreCase)));
                else if (tv.TypeCode == 8) ents = ents.Where(e => names.Any(n => n == "*" || string.Equals(n, e.Layer, StringComparison.OrdinalIgnoreCase)));
                else ents = Enumerable.Empty<Entity>();
            }
            return Selection(ents.Select(e => e.ObjectId));
        }

        /// <summary>The pickfirst set (entities clicked in the view).</summary>
        public PromptSelectionResult SelectImplied() => Selection(Document.Implied.Where(id => id.IsValid && !id.IsErased));

        private static PromptSelectionResult Selection(IEnumerable<ObjectId> found)
        {
            ObjectId[] ids = found.ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }
    }

}
