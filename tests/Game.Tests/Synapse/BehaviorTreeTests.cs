/*
 * Builds a small behavior tree by writing its binary form by hand and reading it back with
 * Behavior.Read, then ticks it against a stub agent whose actions are scripted lists of
 * TickResult. The stub logs each step it yields, so the tests check both the tree's result and
 * which actions ran in what order.
 */
using System.Collections.Generic;
using System.IO;
using Synapse;
using Xunit;

namespace Game.Tests.Synapse
{
	public class BehaviorTreeTests
	{
		/// <summary>
		/// Each named action yields its scripted results one per tick, logging the name before
		/// each; a name without a script gives null, which the tests show the tree treating as a
		/// failed action.
		/// </summary>
		class Agent : IAgent
		{
			public List<string> ran = new List<string>();
			public Dictionary<string, TickResult[]> routines = new Dictionary<string, TickResult[]>();
			public string Name { get { return "agent"; } }
			public IEnumerator<TickResult> GetAction(string actionName)
			{
				if (!routines.ContainsKey(actionName)) return null;
				return Run(actionName);
			}
			IEnumerator<TickResult> Run(string actionName)
			{
				foreach (TickResult result in routines[actionName]) { ran.Add(actionName); yield return result; }
			}
		}

		/// <summary>
		/// A node is written as its kind byte and name, then an action name for an action or a
		/// child count for a composite; children follow their parent in order.
		/// </summary>
		static void Action(BinaryWriter w, string name, string actionName) { w.Write((byte)3); w.Write(name); w.Write(actionName); }
		static void Composite(BinaryWriter w, byte kind, string name, int children) { w.Write(kind); w.Write(name); w.Write(children); }

		// Selector [ Sequence [ Check, Attack ], Wait ]
		static Behavior ReadTree()
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			Composite(w, 2, "Root", 2);
			Composite(w, 1, "Engage", 2);
			Action(w, "Check", "None");
			Action(w, "Attack", "Fire");
			w.Write(false);
			Action(w, "Wait", "Idle");
			w.Write(false);
			w.Flush();
			// Rewind so Behavior.Read starts at the first node.
			stream.Position = 0;
			return Behavior.Read(stream);
		}

		[Fact]
		public void TreeReadFromBytesRunsItsActionsInOrder()
		{
			Behavior root = ReadTree();
			Agent agent = new Agent();
			agent.routines["Check"] = new[] { TickResult.Success };
			agent.routines["Fire"] = new[] { TickResult.Underway, TickResult.Success };
			agent.routines["Idle"] = new[] { TickResult.Success };
			root.Agent = agent;

			// Fire's Underway holds the first tick; on the second, Check is run again while Fire
			// resumes to its Success, giving the log Check, Fire, Check, Fire.
			Assert.Equal(TickResult.Underway, root.Tick());
			Assert.Equal(TickResult.Success, root.Tick());
			Assert.Equal(new[] { "Check", "Fire", "Check", "Fire" }, agent.ran);
		}

		[Fact]
		public void SelectorFallsBackWhenSequenceFailsAndMissingActionFails()
		{
			Behavior root = ReadTree();
			Agent agent = new Agent();
			agent.routines["Check"] = new[] { TickResult.Fail };
			agent.routines["Idle"] = new[] { TickResult.Success };
			root.Agent = agent;
			// Check fails, so the sequence fails before Fire and the selector falls back to Idle.
			Assert.Equal(TickResult.Success, root.Tick());
			Assert.Equal(new[] { "Check", "Idle" }, agent.ran);

			agent.routines.Remove("Idle");
			// With Check still failing and Idle unscripted, both branches fail.
			Assert.Equal(TickResult.Fail, root.Tick());

			// A routine that ends without a result fails as a missing one does, and is not started
			// again without end.
			agent.routines["Check"] = new TickResult[0];
			agent.routines["Idle"] = new[] { TickResult.Success };
			// The empty Check logs nothing and fails, so Idle succeeds in the same tick.
			Assert.Equal(TickResult.Success, root.Tick());
		}
	}
}
