/*
 * Checks ModelEntity and ModelList under ModelTransaction. Entities are marked changed, removed or
 * new inside a transaction, and Commit applies each mark through OnApply. An inner Commit only
 * postpones its step to the outer transaction, and disposing without a successful commit rolls
 * every step back through OnRollbackPreviousSteps and OnRollback. Item records each hook call so
 * the tests can compare the order and state of the calls.
 */
using System;
using System.Collections.Generic;
using ZalraVo.Common.ModelLayer;
using Xunit;

namespace ZalraVo.Common.Tests
{
    public class ModelLayerTests
    {
        class Item : ModelEntity<string>
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// When set, OnApply throws after logging, which makes a commit fail.
            /// </summary>
            public bool FailApply;

            public Item(string name, bool isNew = false) : base(name, isNew) { }

            public void Change() { SetDirty(); }
            public void Remove() { SetRemoved(); }
            public void MarkNew() { SetNew(); }

            protected override void OnApply(ModelStates state)
            {
                Calls.Add("apply " + state);
                if (FailApply)
                    throw new FormatException();
            }

            protected override void OnRollbackPreviousSteps(ModelStates state) { Calls.Add("undo " + state); }
            protected override void OnRollback(ModelStates state) { Calls.Add("rollback " + state); }
        }

        class LateItem : Item
        {
            public LateItem() : base("late", true) { }
            /// <summary>
            /// Enlists only when it is added to a list, not when it is created.
            /// </summary>
            protected override ModelTransactionEnlistModes EnlistMode { get { return ModelTransactionEnlistModes.EnlistOnAddition; } }
        }

        [Fact]
        public void CommitAppliesEachChangeAndDropsRemovedEntities()
        {
            Item a = new Item("a"), b = new Item("b"), c;
            var list = new ModelList<Item>(new[] { a, b });
            using (var tx = new ModelTransaction())
            {
                a.Change();
                b.Remove();
                list.Add(c = new Item("c", true));
                Assert.True(a.IsDirty && b.IsRemoved && c.IsNew);

                tx.Commit();
                Assert.Equal(ModelTransactionStates.Committed, tx.State);
                // A committed transaction refuses a second Commit.
                Assert.Throws<InvalidOperationException>(() => tx.Commit());
            }

            Assert.Equal(new[] { "apply Modified" }, a.Calls);
            Assert.Equal(new[] { "apply Removed" }, b.Calls);
            Assert.Equal(new[] { "apply Added" }, c.Calls);
            // Commit removes b, whose state was Removed, from the list.
            Assert.Equal(new[] { a, c }, list);
            Assert.False(a.IsDirty || c.IsDirty);
        }

        [Fact]
        public void ANestedCommitIsAStepThatTheOuterCommitFinishes()
        {
            Item c, d;
            var list = new ModelList<Item>();
            using (var outer = new ModelTransaction())
            {
                using (var inner = new ModelTransaction())
                {
                    list.Add(c = new Item("c", true));
                    list.Add(d = new Item("d", true));
                    inner.Commit();
                    // The inner commit leaves its work Postponed, and no OnApply runs until the
                    // outer Commit.
                    Assert.Equal(ModelTransactionStates.Postponed, inner.State);
                }
                Assert.Empty(c.Calls);
                c.Remove();
                d.Change();
                outer.Commit();
            }

            // c, added in the inner step and removed in the outer one, is applied as Unchanged and
            // leaves the list. d, added and then changed, is still applied as Added.
            Assert.Equal(new[] { "apply Unchanged" }, c.Calls);
            Assert.Equal(new[] { "apply Added" }, d.Calls);
            Assert.Equal(new[] { d }, list);
        }

        [Fact]
        public void RollbackUndoesEveryStep()
        {
            Item a = new Item("a"), c, e;
            var list = new ModelList<Item>(new[] { a });
            using (new ModelTransaction())
            {
                using (var inner = new ModelTransaction())
                {
                    list.Add(c = new Item("c", true));
                    inner.Commit();
                }
                a.Change();
                list.Add(e = new Item("e", true));
            }

            Assert.Equal(new[] { a }, list);
            // Disposing without a commit calls OnRollbackPreviousSteps and then OnRollback for
            // each enlisted entity, with the states listed here. The added entities leave the list
            // and every dirty flag is cleared.
            Assert.Equal(new[] { "undo Unchanged", "rollback Modified" }, a.Calls);
            Assert.Equal(new[] { "undo Removed", "rollback Added" }, c.Calls);
            Assert.Equal(new[] { "undo Unchanged", "rollback Added" }, e.Calls);
            Assert.False(a.IsDirty || c.IsDirty || e.IsDirty);
        }

        [Fact]
        public void RefusesIllegalChangesAndAFailingApplyFailsTheCommit()
        {
            var a = new Item("a") { FailApply = true };
            // Outside any transaction, Change throws.
            Assert.Throws<InvalidOperationException>(() => a.Change());
            var late = new LateItem();
            var list = new ModelList<Item>();

            using (var tx = new ModelTransaction())
            {
                using (var inner = new ModelTransaction())
                {
                    a.Remove();
                    inner.Commit();
                }
                // After a committed removal the entity refuses Change and MarkNew, and a new
                // entity cannot be removed.
                Assert.Throws<InvalidOperationException>(() => a.Change());
                Assert.Throws<InvalidOperationException>(() => a.MarkNew());
                Assert.Throws<InvalidOperationException>(() => new Item("n", true).Remove());
                list.Add(late);

                // a's OnApply throws FormatException, which surfaces from Commit and leaves the
                // transaction Active.
                Assert.Throws<FormatException>(() => tx.Commit());
                Assert.Equal(ModelTransactionStates.Active, tx.State);
            }

            // Disposing the failed transaction rolls back the removal and the addition.
            Assert.Equal(new[] { "apply Removed", "undo Added", "rollback Removed" }, a.Calls);
            // late was enlisted by list.Add and is rolled back like any other added entity.
            Assert.Equal(new[] { "undo Unchanged", "rollback Added" }, late.Calls);
            Assert.Empty(list);
        }
    }
}
