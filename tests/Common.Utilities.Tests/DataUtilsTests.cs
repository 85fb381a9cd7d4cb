/*
 * Checks the DataUtils copy, compare and DataTable helpers on the test models. The copy tests
 * differ in how names match and how deep values go: CloneObject and CopyComplexObject build new
 * child objects, PropertiesSet matches names ignoring case and leaves lists out, and
 * CopyPropertiesTo matches exact names and shares references. The DataTable tests use Item rows,
 * one of which is null except for its price.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace Common.Utilities.Tests
{
    public class DataUtilsTests
    {
        private static Order NewOrder()
        {
            return new Order
            {
                Id = 7,
                Customer = "Rossi",
                Address = new Address { City = "Roma" },
                Lines = new List<Line> { new Line { Id = 1, Item = "a" }, new Line { Id = 2, Item = "b" } },
            };
        }

        private static Item[] Items()
        {
            // The second item's null Name and null Qty let the DataTable tests check DBNull
            // handling.
            return new[] { new Item { Name = "a", Qty = 2, Price = 1m }, new Item { Name = null, Qty = null, Price = 3m } };
        }

        [Fact]
        public void CloneObject_CopiesIntoAnotherTypeListsToArraysAndBack()
        {
            Order order = NewOrder();

            OrderView view = DataUtils.CloneObject<OrderView, Order>(order);
            // Order holds its lines in a List and OrderView holds them in an array, so this pair
            // of calls converts list to array and back.
            Order back = DataUtils.CloneObject<Order, OrderView>(view);

            Assert.Equal(7, view.Id);
            Assert.Equal("Rossi", view.Customer);
            Assert.Equal(new[] { "a", "b" }, view.Lines.Select(l => l.Item));
            Assert.NotSame(order.Lines[0], view.Lines[0]);
            Assert.NotSame(order.Address, view.Address);
            Assert.Equal("Roma", view.Address.City);
            Assert.Equal(new[] { "a", "b" }, back.Lines.Select(l => l.Item));

            Label label = new Label { Words = new List<string> { "x" }, Sizes = new[] { 4, 5 }, Kind = Kind.Service, Time = TimeSpan.FromHours(1) };
            // Label is not a BaseModel; its list, array, enum and TimeSpan values are expected to
            // copy unchanged.
            Label copy = DataUtils.CloneObject<Label, Label>(label);
            Assert.Equal(new[] { "x" }, copy.Words);
            Assert.Equal(new[] { 4, 5 }, copy.Sizes);
            Assert.Equal(Kind.Service, copy.Kind);
            Assert.Equal(TimeSpan.FromHours(1), copy.Time);
        }

        [Fact]
        public void CloneObject_NullGivesNullAndAMissingPropertyThrows()
        {
            Assert.Null(DataUtils.CloneObject<OrderView, Order>(null));
            // Address has no Customer or Lines, so copying an Order into it fails. Assert.Throws
            // requires exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => DataUtils.CloneObject<Address, Order>(NewOrder()));
        }

        [Fact]
        public void CopyComplexObject_WritesTheValuesOntoTheTarget()
        {
            Order order = NewOrder();
            OrderView target = new OrderView { Id = 9, Customer = "old" };

            DataUtils.CopyComplexObject(order, target);

            // The target's existing Id 9 and Customer "old" are overwritten with 7 and Rossi.
            Assert.Equal(7, target.Id);
            Assert.Equal("Rossi", target.Customer);
            Assert.Equal("b", target.Lines[1].Item);
            Assert.NotSame(order.Address, target.Address);
        }

        [Fact]
        public void PropertiesSetCopiesSimpleValuesIgnoringCase_CopyPropertiesToCopiesSameNames()
        {
            Line line = new Line { Item = "a", Price = 2m, Parts = new List<Part>() };
            LineRow set = new LineRow();
            LineRow copied = new LineRow();

            DataUtils.PropertiesSet(line, set);
            line.CopyPropertiesTo(copied);

            // ITEM and price differ from Item and Price only in case, so PropertiesSet copies them
            // and leaves the Parts list null. CopyPropertiesTo copies only Parts, the one exact
            // match, by reference.
            Assert.Equal("a", set.ITEM);
            Assert.Equal(2m, set.price);
            Assert.Null(set.Parts);
            Assert.Null(copied.ITEM);
            Assert.Same(line.Parts, copied.Parts);
        }

        [Fact]
        public void CopyListAndCopyList2_AppendNewItems()
        {
            List<Line> lines = new List<Line> { new Line { Item = "a", Parts = new List<Part>() } };
            List<LineRow> target = new List<LineRow> { new LineRow { ITEM = "x" } };

            DataUtils.CopyList(lines, target);
            DataUtils.CopyList2(lines, target);

            // Both calls append after the existing row: CopyList adds the case-insensitive copy,
            // with ITEM "a" and no Parts, and CopyList2 adds the exact-name copy, with ITEM null
            // and the shared Parts list.
            Assert.Equal(new[] { "x", "a", null }, target.Select(r => r.ITEM));
            Assert.Null(target[1].Parts);
            Assert.Same(lines[0].Parts, target[2].Parts);
        }

        [Fact]
        public void IsModifiedObject_SkipsTheStateFlags()
        {
            Line stored = new Line { Id = 1, Item = "a" };
            Line edited = new Line { Id = 1, Item = "a", IsNew = true, IsModified = true };

            // Only the state flags differ and they are ignored; the Item change that follows is
            // detected.
            Assert.False(DataUtils.IsModifiedObject(edited, stored));
            edited.Item = "b";
            Assert.True(DataUtils.IsModifiedObject(edited, stored));
        }

        [Fact]
        public void ToNonAnonymousList_ConvertsTheElementType()
        {
            object longs = new List<int> { 1, 2 }.ToNonAnonymousList(typeof(long));

            // Each int is converted to long, giving a List<long> of 1 and 2.
            Assert.Equal(new List<long> { 1, 2 }, longs);
        }

        [Fact]
        public void ConvertToDataTable_TypedOrStringColumns()
        {
            DataTable typed = DataUtils.ConvertToDataTable(Items());
            DataTable text = DataUtils.ConvertToDataTable(Items(), true);

            Assert.Equal(typeof(int), typed.Columns["Qty"].DataType);
            Assert.Equal(2, typed.Rows[0]["Qty"]);
            // A null int? becomes DBNull in an int column. With true, every column is a string, so
            // 2 becomes "2".
            Assert.Equal(DBNull.Value, typed.Rows[1]["Qty"]);
            Assert.Equal(typeof(string), text.Columns["Qty"].DataType);
            Assert.Equal("2", text.Rows[0]["Qty"]);
            Assert.Equal(DBNull.Value, text.Rows[1]["Name"]);
        }

        [Fact]
        public void DataTableRowsToObjects_DBNullKeepsTheDefaultOrThrows()
        {
            DataTable dt = DataUtils.ConvertToDataTable(Items());

            List<Item> list = dt.ConvertDataTableToCollection<Item>();
            Item first = DataUtils.DataRowToCustomObject<Item>(dt.Rows[0]);

            Assert.Equal(2, list[0].Qty);
            Assert.Null(list[1].Name);
            Assert.Null(list[1].Qty);
            Assert.Equal(3m, list[1].Price);
            Assert.Equal("a", first.Name);
            Assert.Equal(2, first.Qty);
            // On the row holding DBNull, ConvertDataTableToCollection leaves those properties
            // null, but DataRowToCustomObject throws an ArgumentException or a subclass of it.
            Assert.ThrowsAny<ArgumentException>(() => DataUtils.DataRowToCustomObject<Item>(dt.Rows[1]));
        }

        [Fact]
        public void DictionaryProps_Values_FromType_MapsEachProperty()
        {
            Dictionary<string, object> dict = DataUtils.DictionaryProps_Values_FromType(Items()[0]);

            // The dictionary has one entry per Item property, keyed by name, and a null object
            // gives an empty dictionary.
            Assert.Equal(3, dict.Count);
            Assert.Equal("a", dict["Name"]);
            Assert.Equal(2, dict["Qty"]);
            Assert.Empty(DataUtils.DictionaryProps_Values_FromType(null));
        }
    }
}
