/*
 * Checks CompareUtils on a small model tree: an order with an address and lines, lines holding
 * parts, and a book holding orders. Most tests clone a stored tree, edit the clone and pass edited
 * and stored trees to GetChanges. They then read the returned tree's Ids and its IsNew, IsModified
 * and IsDeleted flags. StoredOrder builds a fresh tree on each call, so one test's edits cannot
 * reach another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Common.Utilities.Tests
{
    public class CompareUtilsTests
    {
        private static Order StoredOrder()
        {
            return new Order
            {
                Id = 1,
                Customer = "Rossi",
                Address = new Address { Id = 1, City = "Roma" },
                Lines = new List<Line>
                {
                    new Line { Id = 1, Item = "a", Price = 1.0m },
                    new Line { Id = 2, Item = "b", Price = 2m },
                    new Line { Id = 3, Item = "c", Price = 3m },
                },
            };
        }

        [Fact]
        public void CloneBaseObject_CopiesTheTreeAndClearsEveryState()
        {
            Order source = StoredOrder();
            // Flags are set on the root, a single child and a list element, so the test can check
            // that true clears each of them and false keeps each of them.
            source.IsNew = true;
            source.Address.IsModified = true;
            source.Lines[0].IsDeleted = true;
            source.Lines[0].Kind = Kind.Service;
            source.Lines[0].Time = TimeSpan.FromHours(1);

            Order clone = (Order)DataUtils.CompareUtils.CloneBaseObject(source, true);

            Assert.NotSame(source.Lines, clone.Lines);
            Assert.NotSame(source.Lines[0], clone.Lines[0]);
            Assert.NotSame(source.Address, clone.Address);
            Assert.Equal(new[] { 1, 2, 3 }, clone.Lines.Select(l => l.Id));
            Assert.Equal("Roma", clone.Address.City);
            Assert.Equal(Kind.Service, clone.Lines[0].Kind);
            Assert.Equal(TimeSpan.FromHours(1), clone.Lines[0].Time);
            Assert.False(clone.IsNew);
            Assert.False(clone.Address.IsModified);
            Assert.False(clone.Lines[0].IsDeleted);

            Order kept = (Order)DataUtils.CompareUtils.CloneBaseObject(source, false);
            Assert.True(kept.IsNew);
            Assert.True(kept.Address.IsModified);
            Assert.True(kept.Lines[0].IsDeleted);
        }

        [Fact]
        public void GetChanges_ReportsModifiedNewAndDeletedChildren()
        {
            Order stored = StoredOrder();
            Order edited = (Order)DataUtils.CompareUtils.CloneBaseObject(stored, true);
            // 1.00m equals the stored 1.0m as a decimal although its scale differs. Id 1 is
            // missing from the expected Ids, so this edit must not count as a change.
            edited.Lines[0].Price = 1.00m;
            edited.Lines[2].Item = "c2";
            edited.Lines.RemoveAt(1);
            edited.Lines.Add(new Line { Id = 4, Item = "d" });
            edited.Address.City = "Milano";

            Order changes = (Order)DataUtils.CompareUtils.GetChanges(edited, stored, true);

            Assert.True(changes.IsModified);
            Assert.True(changes.Address.IsModified);
            Assert.Equal(new[] { 3, 4, 2 }, changes.Lines.Select(l => l.Id));
            Assert.True(changes.Lines[0].IsModified);
            Assert.True(changes.Lines[1].IsNew);
            Assert.True(changes.Lines[2].IsDeleted);
            Assert.Equal("b", changes.Lines[2].Item);
        }

        [Fact]
        public void GetChanges_PrunesUnchangedAndFlagsTheRootOnlyAsAsked()
        {
            Order stored = StoredOrder();
            Order edited = StoredOrder();
            // If either tree is null, the result is null.
            Assert.Null(DataUtils.CompareUtils.GetChanges(null, stored, true));
            Assert.Null(DataUtils.CompareUtils.GetChanges(edited, null, true));

            Order same = (Order)DataUtils.CompareUtils.GetChanges(edited, stored, true);
            Assert.False(same.IsModified);
            // With nothing changed, the child list and the address come back null rather than
            // empty or copied.
            Assert.Null(same.Lines);
            Assert.Null(same.Address);

            edited.Lines[1].Item = "b2";
            edited.Lines[2].Kind = Kind.Service;
            Order childOnly = (Order)DataUtils.CompareUtils.GetChanges(edited, stored, false);
            Assert.False(childOnly.IsModified);
            Assert.Equal(new[] { 2, 3 }, childOnly.Lines.Select(l => l.Id));
            Assert.All(childOnly.Lines, l => Assert.True(l.IsModified));

            Order noAddress = StoredOrder();
            noAddress.Address = null;
            // A child present in stored but null in edited counts as the root's own change, so the
            // root is flagged even with false.
            Assert.True(DataUtils.CompareUtils.GetChanges(noAddress, StoredOrder(), false).IsModified);

            edited.Customer = "Bianchi";
            stored.Address = null;
            Order own = (Order)DataUtils.CompareUtils.GetChanges(edited, stored, false);
            Assert.True(own.IsModified);
            // An address only in edited comes back as new, and the changed Customer flags the
            // root.
            Assert.True(own.Address.IsNew);
        }

        [Fact]
        public void GetChanges_CountsNewChildrenAndChangesBelowTheFirstLevel()
        {
            Order stored = new Order { Id = 1, Customer = "Rossi", Lines = new List<Line>() };
            Order edited = new Order { Id = 1, Customer = "Rossi", Lines = new List<Line> { new Line { Id = 5 } } };
            Order added = (Order)DataUtils.CompareUtils.GetChanges(edited, stored, true);
            // With true, adding a child to an empty stored list flags the root.
            Assert.True(added.IsModified);
            Assert.True(added.Lines.Single().IsNew);

            stored.Lines.Add(new Line { Id = 5, Parts = new List<Part> { new Part { Id = 1, Code = "x" } } });
            edited = (Order)DataUtils.CompareUtils.CloneBaseObject(stored, true);
            edited.Lines[0].Parts[0].Code = "y";
            // A Part change two levels down is expected to be found, and with true the line and
            // the order above it are flagged as well.
            Order order = (Order)DataUtils.CompareUtils.GetChanges(edited, stored, true);
            Assert.True(order.IsModified);
            Assert.True(order.Lines.Single().IsModified);
            Assert.True(order.Lines.Single().Parts.Single().IsModified);

            Book storedBook = new Book { Id = 1, Orders = new List<Order> { stored } };
            Book editedBook = new Book { Id = 1, Orders = new List<Order> { edited } };
            Book book = (Book)DataUtils.CompareUtils.GetChanges(editedBook, storedBook, false);
            Line line = book.Orders.Single().Lines.Single();
            // With false at the book, none of the book, the order or the line is flagged; only the
            // part itself is.
            Assert.False(book.IsModified || book.Orders[0].IsModified || line.IsModified);
            Assert.True(line.Parts.Single().IsModified);
        }

        [Fact]
        public void GetChanges_NullEditedListDeletesTheStoredChildren()
        {
            Order stored = new Order { Id = 1, Lines = new List<Line> { new Line { Id = 1 }, new Line { Id = 2 } } };
            Order edited = new Order { Id = 1 };

            // A null Lines in edited, against two stored lines, is expected to return both lines
            // as deleted only and to flag the order.
            Order changes = (Order)DataUtils.CompareUtils.GetChanges(edited, stored, true);

            Assert.True(changes.IsModified);
            Assert.Equal(new[] { 1, 2 }, changes.Lines.Select(l => l.Id));
            Assert.All(changes.Lines, l => Assert.True(l.IsDeleted && !l.IsNew && !l.IsModified));
        }

        [Fact]
        public void GetList_ReturnsTheElementsAsBaseModels()
        {
            List<Line> lines = StoredOrder().Lines;

            List<BaseModel> list = DataUtils.CompareUtils.GetList(lines);

            // The same elements come back in the same order, and a null input gives null.
            Assert.Equal(lines, list);
            Assert.Null(DataUtils.CompareUtils.GetList(null));
        }
    }
}
