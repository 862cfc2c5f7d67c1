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
using Core = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.EditorInput
{
	public enum PromptStatus { OK = 5100, Cancel = -5002, Error = -5001 }
	public enum SamplerStatus { OK = 0, NoChange = 1, Cancel = 2 }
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
		/// <summary>
		/// The message is dropped in this stub, whereas AutoCAD keeps it as the prompt text shown
		/// to the user.
		/// </summary>
		public JigPromptPointOptions(string message) { }
		public UserInputControls UserInputControls { get; set; }
		public Point3d BasePoint { get; set; }
		public bool UseBasePoint { get; set; }
	}

	public class JigPrompts
	{
		private readonly Point3d point;
		internal JigPrompts(Point3d point) { this.point = point; }
		/// <summary>
		/// Every option is ignored here and the status is always OK with the sampled point, unlike
		/// AutoCAD, where the user input controls and base point shape the prompt and a null or
		/// cancelled input gives another status.
		/// </summary>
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

	public class PointMonitorEventArgs : EventArgs { }
	public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

	public class Editor
	{
		internal Editor(Document doc) { Document = doc; }
		public Document Document { get; }
		/// <summary>
		/// This is fixed at identity and read-only in this stub; AutoCAD's editor reports the
		/// current UCS and lets code set it.
		/// </summary>
		public Matrix3d CurrentUserCoordinateSystem { get; } = Matrix3d.Identity;
		public event PointMonitorEventHandler PointMonitor;
		internal void RaisePointMonitor() => Standin.CadHost.Raise(PointMonitor, this, new PointMonitorEventArgs());

		public void UpdateScreen() => Standin.CadHost.Invalidate();

		/// <summary>Waits for the next input token: a point answers OK, "\x03" cancels, anything else re-prompts.</summary>
		public PromptPointResult GetPoint(string message)
		{
			Point3d? p = Standin.Engine.WaitPoint(message);
			return new PromptPointResult(p.HasValue ? PromptStatus.OK : PromptStatus.Cancel, p ?? Point3d.Origin);
		}

		/// <summary>The next point is where the cursor is dragged to: the jig samples and updates there, then the
		/// button is released (PreTranslateMessage, WM_LBUTTONUP); a "\x03" then waiting cancels the drag.</summary>
		public PromptResult Drag(Jig jig)
		{
			Standin.Engine.DraggingJig = jig;
			try
			{
				Point3d? p = Standin.Engine.WaitPoint("Drag:");
				if (p == null || jig.CallSampler(new JigPrompts(p.Value)) == SamplerStatus.Cancel) return new PromptResult(PromptStatus.Cancel);
				jig.CallUpdate();
				Standin.CadHost.Invalidate();
				Core.RaisePreTranslate(new PreTranslateMessageEventArgs(new Standin.Msg { message = Standin.Msg.WM_LBUTTONUP }));
				System.Windows.Forms.Application.DoEvents();
				int i = Document.Input.ToString().IndexOf('\x03');
				if (i >= 0) Document.Input.Remove(i, 1);
				return new PromptResult(i >= 0 ? PromptStatus.Cancel : PromptStatus.OK);
			}
			finally { Standin.Engine.DraggingJig = null; }
		}

		/// <summary>Group codes 0 (DXF names) and 8 (layers), comma lists, ignoring case; any other code matches nothing.</summary>
		public PromptSelectionResult SelectAll(SelectionFilter filter)
		{
			IEnumerable<Entity> ents = Document.Database.Entities;
			foreach (TypedValue tv in filter.Values)
			{
				string[] names = (Convert.ToString(tv.Value) ?? "").Split(',').Select(x => x.Trim()).ToArray();
				// Only a lone * acts as a wildcard; any other pattern is compared literally,
				// unlike AutoCAD filters, which match wildcard patterns.
				ents = ents.Where(e => names.Any(n => n == "*" && (tv.TypeCode == 0 || tv.TypeCode == 8)
					|| string.Equals(n, tv.TypeCode == 0 ? e.GetRXClass().DxfName : tv.TypeCode == 8 ? e.Layer : null, StringComparison.OrdinalIgnoreCase)));
			}
			return Selection(ents.Select(e => e.ObjectId));
		}

		public PromptSelectionResult SelectImplied() => Selection(Document.Implied.Where(id => id.IsValid && !id.IsErased));

		private static PromptSelectionResult Selection(IEnumerable<ObjectId> found)
		{
			ObjectId[] ids = found.ToArray();
			return new PromptSelectionResult(ids.Length == 0 ? PromptStatus.Error : PromptStatus.OK, ids.Length == 0 ? null : new SelectionSet(ids));
		}
	}
}
