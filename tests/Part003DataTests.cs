using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Privevex.Noah.ClientIF;
using Privevex.Noah.Modules;
using Xunit;
using Action = Privevex.Noah.Modules.Action;

namespace Tests.Part003
{
	// A patient's sessions and actions, the action collection and categories, unbound
	// actions; then the rules they rest on. Sample data: session 1 of 2024 holds action 1 (module
	// 65539, audiogram) and action 2 (module 65537, refers to 1); unbound action 10 (module 65537).
	public class DataTests : ModuleApiTest
	{
		/// <summary>
		/// Same ids as in ConnectTests. They must match the sample data.
		/// </summary>
		const int FittingModule2 = 65538, Audiometer = 65539;
		/// <summary>
		/// Must equal the stored creation time of unbound action 10 exactly, to the tick.
		/// </summary>
		static readonly DateTime UnboundCreated = new DateTime(2024, 3, 2, 9, 0, 0);

		readonly List<string> events = new List<string>();
		INoahClient other;
		int otherId;

		// Another client of the server (the Noah GUI or another module program).
		INoahClient Other
		{
			// Connects lazily on first read. otherId is only set by that call, which works because
			// C# evaluates Other before the otherId argument in Other.X(otherId, ...).
			get { return other ?? (other = new NoahClientConnect().Connect(null, NoahAppType.APPLICATION_CLIENT_LOCAL, null, out otherId)); }
		}

		IAction ServerAction(int id)
		{
			// Single throws if the id is absent. The server's collection still lists removed
			// actions.
			return Other.GetActionCollection(otherId, null).Single(a => a.ID(otherId) == id);
		}

		static Action NewAction(string description, int[] references = null)
		{
			// Data type 2/1, the category of sample action 2.
			return new Action { Description = description, DataType = new DataType(2, 1, 0), ReferencedActions = references };
		}

		Actions FirstSession()
		{
			// Sessions[0] is the stored 2024 session; a session created today is listed after it.
			return Api.CurrentPatient.Sessions[0].Actions;
		}

		void Subscribe()
		{
			Api.EventPublisher.Notify += (sender, e) => { var n = (NotifyEventArgs)e; lock (events) events.Add(n.Notification + " " + n.ActionId); };
		}

		// Notify runs on the publisher's worker thread.
		string[] WaitForEvents(int count)
		{
			for (int i = 0; i < 200 && events.Count < count; i++)
				Thread.Sleep(25);
			Thread.Sleep(100);
			lock (events)
				return events.ToArray();
		}

		[Fact]
		public void SessionsAndActionsAreReadCreatedUpdatedAndRemoved()
		{
			Connect();
			Actions first = FirstSession();
			Assert.Equal(new[] { 1, 2 }, first.Select(a => a.Id));
			Action audiogram = first.Get(1, false);
			Assert.Equal("Audiogram", audiogram.Description);
			Assert.Equal("Audiometer", audiogram.Module.Name);
			// Validation reads the stored data itself.
			audiogram.ValidateData();
			// Validating does not alter the stored data read back here.
			Assert.StartsWith("<Audiogram>", Encoding.UTF8.GetString(audiogram.GetPublicData()));
			Assert.Equal(new[] { 1 }, first.Get(2, false).ReferencedActions);
			audiogram.ValidateData();
			// Action 2's stored data fails validation.
			Assert.Throws<FormatException>(() => first.Get(2, false).ValidateData());
			// Converting to its own format is allowed. 500 to 501 goes through the one registered
			// converter and keeps the bytes, including for a copy. Format 502 has no converter and
			// gives null.
			Assert.Equal(500, audiogram.ConvertData(500).DataType.Format);
			foreach (Action converted in new[] { audiogram.ConvertData(501), audiogram.Copy().ConvertData(501) })
			{
				Assert.Equal(501, converted.DataType.Format);
				Assert.Equal(audiogram.GetPublicData(), converted.GetPublicData());
			}
			Assert.Null(audiogram.ConvertData(502));

			// Adding through the old session's collection puts the action in a new current
			// session, not in session 1.
			int id = first.Add(NewAction("Fitting today"));
			Session today = Api.CurrentPatient.CurrentSession;
			Assert.Equal(new[] { 1, today.Id }, Api.CurrentPatient.Sessions.Select(s => s.Id));
			today.Actions.Add(new[] { NewAction("Batch 1"), NewAction("Batch 2") });
			Assert.Equal(3, today.Actions.Count);
			// The 2 sample actions plus the 3 just added.
			Assert.Equal(5, Other.GetActionCollection(otherId, null).Count());

			Action fitting = today.Actions.Get(id, false);
			// Setting a property on a stored action writes it to the server at once.
			fitting.Description = "Fitting changed";
			Action changes = fitting.Copy();
			changes.Hidden = true;
			changes.SetPrivateData(new byte[] { 7 });
			fitting.Update(changes);
			IAction stored = ServerAction(id);
			Assert.Equal("Fitting changed", stored.Description(otherId));
			Assert.True(stored.Hidden(otherId));
			Assert.Equal(new byte[] { 7 }, stored.PrivateData(otherId));
			// Each write archives the previous version: the direct Description set, then Update,
			// gives 2.
			Assert.Equal(2, fitting.GetArchivedActionsCount());
			Assert.Equal("Fitting today", fitting.GetArchivedActions()[0].Description);
			// An action of no session only keeps the changes.
			Action local = NewAction("Local");
			Action localChanges = local.Copy();
			localChanges.Description = "Local changed";
			local.Update(localChanges);
			Assert.Equal("Local changed", local.Description);

			// The server marks the action removed rather than deleting it.
			today.Actions.Remove(id);
			Assert.DoesNotContain(id, today.Actions.Select(a => a.Id));
			Assert.True(stored.IsRemoved(otherId));
		}

		[Fact]
		public void ActionCollectionIsASnapshotWithoutRemovedActions()
		{
			Connect();
			int id, session;
			Other.AddAction(otherId, "Removed", 0, 1, 0, Audiometer, 2, null, null, null, false, DateTime.Now, out id, out session);
			ServerAction(id).Remove(otherId);

			var collection = Api.ActionCollection;
			Other.AddAction(otherId, "Later", 0, 1, 0, Audiometer, 2, null, null, null, false, DateTime.Now, out id, out session);

			// A snapshot: "Later" was added after it was taken, and the removed action is left
			// out.
			Assert.Equal(new[] { 1, 2 }, collection.Select(a => a.Id));
			Assert.Equal(new[] { "1/500", "2/1" }, Api.ActionCategories.Select(t => t.Code + "/" + t.Format));
		}

		[Fact]
		public void UnboundActionsAreListedAddedUpdatedAndRemoved()
		{
			Connect();
			UnboundActions list = Api.UnboundActionCollection;
			Assert.Equal(new[] { 10 }, list.Select(u => u.Id));

			list.Add(new UnboundAction { Description = "Pending", DataType = new DataType(2, 1, 0) });
			UnboundAction added = list.Single(u => u.Id != 10);
			Assert.Equal(2, Other.GetUnBoundActions(otherId).Count);
			// Only the new unbound action is dated from today on; action 10 is older.
			Assert.Equal(new[] { added.Id }, Api.GetActionByPriority(DateTime.Today, DateTime.MaxValue).Select(u => u.Id));

			added.Description = "Pending changed";
			Assert.Equal("Pending changed", Other.GetUnBoundAction(otherId, added.Id).Description(otherId));
			// The write-through Description set archived the original version.
			Assert.Equal(1, added.GetArchivedActionsCount());
			Assert.Equal("Pending", added.GetArchivedActions()[0].Description);

			list.Remove(added.Id);
			Assert.Equal(new[] { 10 }, list.Select(u => u.Id));

			// An unbound action of no list only keeps the changes.
			UnboundAction local = new UnboundAction { Description = "Local", DataType = new DataType(2, 1, 0) };
			UnboundAction localChanges = local.Copy();
			localChanges.Description = "Local changed";
			local.Update(localChanges);
			Assert.Equal("Local changed", local.Description);
			// Removing from the list marks the server's record removed.
			Assert.True(Other.GetUnBoundAction(otherId, added.Id).IsRemoved(otherId));
		}

		// The events of another client are mirrored locally, never written back: no second copy,
		// no new archived version, and the references to a removed action are dropped locally.
		[Fact]
		public void AnotherClientsActionChangesAreMirroredOnce()
		{
			Connect();
			Subscribe();
			int x, y, session;
			Other.AddAction(otherId, "X", 0, 1, 0, Audiometer, 2, null, null, null, false, DateTime.Now, out x, out session);
			Other.AddAction(otherId, "Y", 0, 1, 0, Audiometer, 2, null, null, new[] { x }, false, DateTime.Now, out y, out session);
			int[] batch = null;
			Other.AddActions(otherId, new[] { "B" }, new short[1], new short[] { 1 }, new short[1], new[] { Audiometer }, new short[] { 2 },
				new byte[1][], new byte[1][], new int[1][], new bool[1], new[] { DateTime.Now }, ref batch, ref session);
			ServerAction(y).Update(otherId, "Y changed", null, null, null, null, null, null, null, null, null, null);
			ServerAction(x).Remove(otherId);

			// AddActions gives one ActionsAdded event, carrying the batch's first id.
			Assert.Equal(new[] { "SessionAdded 0", "ActionAdded " + x, "ActionAdded " + y, "ActionsAdded " + batch[0], "ActionUpdated " + y, "ActionRemoved " + x }, WaitForEvents(6));
			Actions today = Api.CurrentPatient.Sessions.Get(session, false).Actions;
			// The removed X is dropped locally, and Y's reference to it is cleared.
			Assert.Equal(new[] { y, batch[0] }, today.Select(a => a.Id));
			Assert.Equal("Y changed", today.Get(y, false).Description);
			Assert.Null(today.Get(y, false).ReferencedActions);
			// Removed X still counts on the server: 2 sample + X, Y, B = 5.
			Assert.Equal(5, Other.GetActionCollection(otherId, null).Count());
			// Only the other client's own update archived Y. Mirroring it locally wrote nothing
			// back.
			Assert.Equal(1, Other.GetArchivedActionsCount(otherId, y, false));
		}

		[Fact]
		public void ServerEventsKeepTheUnboundActionsInStep()
		{
			Connect();
			Subscribe();
			UnboundActions list = Api.UnboundActionCollection;
			int x, y;
			Other.AddUnBoundAction(otherId, "X", 0, 1, 0, Audiometer, 2, null, null, null, false, DateTime.Now, out x);
			Other.AddUnBoundAction(otherId, "Y", 0, 1, 0, Audiometer, 2, null, null, new[] { x }, false, DateTime.Now, out y);
			Other.GetUnBoundAction(otherId, y).Update(otherId, "Y changed", null, null, null, null, null, null, null, null, null, null);
			Other.GetUnBoundAction(otherId, x).Remove(otherId);

			// The list taken before the events is updated in place.
			Assert.Equal(new[] { 10, y }, list.Select(u => u.Id));
			Assert.Equal("Y changed", list.Get(y, false).Description);
			Assert.Null(list.Get(y, false).ReferencedActions);
			Assert.Equal(1, Other.GetArchivedActionsCount(otherId, y, true));

			Server.RestoreUnboundAction(x);
			Server.ActivateUnboundAction(x, true);
			Server.ActivateUnboundAction(x, false);
			// RestoreUnboundAction puts X back in id order. Each ActivateUnboundAction call, true
			// or false, raises one Updated event.
			Assert.Equal(new[] { 10, x, y }, list.Select(u => u.Id));
			Assert.Equal(3, Other.GetUnBoundActions(otherId).Count);
			Assert.Equal(new[] { "UnboundActionAdded " + x, "UnboundActionAdded " + y, "UnboundActionUpdated " + y, "UnboundActionRemoved " + x,
				"UnboundActionRestored " + x, "UnboundActionUpdated " + x, "UnboundActionUpdated " + x }, WaitForEvents(7));
		}

		[Fact]
		public void OldActionCanBeEditedWhenOldActionsAreAllowed()
		{
			Connect();
			Assert.True(Api.EditOldActionsAllowed);
			// Allowed only because EditOldActionsAllowed is true: action 2 lies in the old
			// session.
			FirstSession().Get(2, false).Description = "Old fitting";
			Assert.Equal("Old fitting", ServerAction(2).Description(otherId));
		}

		[Fact]
		public void ReferencedActionCannotBeEdited()
		{
			Connect(Audiometer);
			// Action 1 belongs to Audiometer, yet is refused because action 2 references it.
			Assert.Throws<InvalidOperationException>(() => FirstSession().Get(1, false).Description = "Changed");
			Assert.Equal("Audiogram", ServerAction(1).Description(otherId));
		}

		[Fact]
		public void AliasModuleCanEditTheActionsOfTheModuleItReplaces()
		{
			Connect(FittingModule2);
			// FittingModule2 may replace FittingModule, the owner of action 2, so its edit is
			// stored.
			FirstSession().Get(2, false).Hidden = true;
			Assert.True(ServerAction(2).Hidden(otherId));
		}

		[Fact]
		public void ActionOfAnotherModuleCannotBeEditedOrRemoved()
		{
			Connect(Audiometer);
			Actions first = FirstSession();
			Assert.Throws<InvalidOperationException>(() => first.Get(2, false).Description = "Changed");
			Assert.Throws<InvalidOperationException>(() => first.Remove(2));
			Assert.Equal("Fitting", ServerAction(2).Description(otherId));
			Assert.False(ServerAction(2).IsRemoved(otherId));

			// A change of the data type alone is refused too.
			Action changes = first.Get(2, false).Copy();
			// Only the data type differs from the stored action; the refusal covers bound and
			// unbound actions alike.
			changes.DataType = new DataType(2, 2, 0);
			Assert.Throws<InvalidOperationException>(() => first.Get(2, false).Update(changes));
			Assert.Equal(1, ServerAction(2).DataFmtStd(otherId));
			UnboundAction pending = Api.UnboundActionCollection.Get(10, false);
			UnboundAction pendingChanges = pending.Copy();
			pendingChanges.DataType = new DataType(2, 2, 0);
			Assert.Throws<InvalidOperationException>(() => pending.Update(pendingChanges));
			Assert.Equal(1, Other.GetUnBoundAction(otherId, 10).DataFmtStd(otherId));
		}

		[Fact]
		public void ReferencedActionsCannotBeRemoved()
		{
			Connect();
			// X lands in the current session, where Y then references it.
			int x = FirstSession().Add(NewAction("X"));
			Actions today = Api.CurrentPatient.CurrentSession.Actions;
			today.Add(NewAction("Y", new[] { x }));
			Assert.Throws<InvalidOperationException>(() => today.Remove(x));
			Assert.False(ServerAction(x).IsRemoved(otherId));

			UnboundActions list = Api.UnboundActionCollection;
			list.Add(new UnboundAction { Description = "Y", DataType = new DataType(2, 1, 0), ReferencedActions = new[] { 10 } });
			Assert.Throws<InvalidOperationException>(() => list.Remove(10));
			Assert.False(Other.GetUnBoundAction(otherId, 10).IsRemoved(otherId));
		}

		[Fact]
		public void UnboundActionsByDateIncludeBothBounds()
		{
			Connect();
			// Both bounds are inclusive: the exact creation time matches, one tick off either side
			// does not.
			Assert.Single(Api.UnboundActions(UnboundCreated, UnboundCreated));
			Assert.Empty(Api.UnboundActions(UnboundCreated.AddTicks(1), DateTime.MaxValue));
			Assert.Empty(Api.UnboundActions(DateTime.MinValue, UnboundCreated.AddTicks(-1)));
		}

		[Fact]
		public void SessionFilterMatchesByModuleCodeAndAnyFormat()
		{
			Connect();
			var filter = new SessionFilter { DataTypes = new DataTypes() };
			filter.DataTypes.Add(new DataType(1, 501, 0));
			// The filter is held by reference, so later changes to it apply without reassigning.
			Api.CurrentPatient.Sessions.Filter = filter;
			Assert.Empty(FirstSession());
			filter.DataTypes.Add(new DataType(1, 500, 0));
			Assert.Equal(new[] { 1 }, FirstSession().Select(a => a.Id));

			SessionFilter copy = filter.Copy();
			filter.DataTypes = new DataTypes();
			// Format -1 matches every format of code 2.
			filter.DataTypes.Add(new DataType(2, -1, 0));
			Assert.Equal(new[] { 2 }, FirstSession().Select(a => a.Id));
			// A module narrows the match further; action 2 is not action 1's module.
			filter.Module = FirstSession().Get(1, false).Module;
			Assert.Empty(FirstSession());
			// Copy is independent of later changes to the original.
			Assert.Equal(2, copy.DataTypes.Count);

			filter.Reset();
			Assert.Equal(new[] { 1, 2 }, FirstSession().Select(a => a.Id));
		}

		[Fact]
		public void DataLargerThanTheServersBlobsIsRefused()
		{
			Connect();
			var action = new Action();
			// The public limit is the server's MaxBigBlobSize (1048576); the private limit 65536
			// is inclusive.
			Assert.Throws<ArgumentException>(() => action.SetPublicData(new byte[1048577]));
			Assert.Throws<ArgumentException>(() => action.SetPrivateData(new byte[65537]));
			action.SetPrivateData(new byte[65536]);
			Assert.Equal(65536, action.GetPrivateData().Length);
		}

		[Fact]
		public void ArchivedCopiesRefuseEdits()
		{
			Connect();
			ServerAction(2).Update(otherId, "Newer", null, null, null, null, null, null, null, null, null, null);
			Other.GetUnBoundAction(otherId, 10).Update(otherId, "Newer", null, null, null, null, null, null, null, null, null, null);

			Action archived = FirstSession().Get(2, false).GetArchivedActions().Single();
			// Archived versions are read-only, and the refused edit adds no archived version.
			Assert.Throws<InvalidOperationException>(() => archived.Description = "Changed");
			UnboundAction archivedUnbound = Api.UnboundActionCollection.Get(10, false).GetArchivedActions().Single();
			Assert.Throws<InvalidOperationException>(() => archivedUnbound.Description = "Changed");
			Assert.Equal(1, Other.GetArchivedActionsCount(otherId, 2, false));
		}
	}
}
