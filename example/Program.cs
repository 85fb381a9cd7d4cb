/*
 * Builds a stored order of three lines, takes a deep copy with its state flags cleared, edits the
 * copy and passes both trees to GetChanges. It prints the flags of the returned order and of each
 * line it returns, then turns the edited lines into a DataTable and prints each row with its
 * values joined by bars.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Common.Utilities;

namespace Example
{
    public class Order : BaseModel
    {
        public string Customer { get; set; }
        public List<OrderLine> Lines { get; set; }
    }

    public class OrderLine : BaseModel
    {
        public string Item { get; set; }
        public decimal Price { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            Order stored = new Order
            {
                Id = 1,
                Customer = "Rossi",
                Lines = new List<OrderLine>
                {
                    new OrderLine { Id = 1, Item = "Pane", Price = 2.5m },
                    new OrderLine { Id = 2, Item = "Latte", Price = 1.2m },
                    new OrderLine { Id = 3, Item = "Olio", Price = 8m },
                },
            };

            // The edited copy: line 3 changed, line 2 removed, line 4 added.
            Order edited = (Order)DataUtils.CompareUtils.CloneBaseObject(stored, true);
            // Index 2 is the line with Id 3. Its price is changed before RemoveAt(1), because
            // removing first would shift that line to index 1.
            edited.Lines[2].Price = 9m;
            edited.Lines.RemoveAt(1);
            edited.Lines.Add(new OrderLine { Id = 4, Item = "Sale", Price = 0.8m });

            Order changes = (Order)DataUtils.CompareUtils.GetChanges(edited, stored, true);
            Print("Order", changes);
            foreach (OrderLine line in changes.Lines)
                Print("  Line", line);

            // After the removal, the edited list holds Ids 1, 3 and 4 in that order, so three rows
            // are printed.
            DataTable table = DataUtils.ConvertToDataTable(edited.Lines.ToArray());
            foreach (DataRow row in table.Rows)
                Console.WriteLine(string.Join(" | ", row.ItemArray));
        }

        private static void Print(string name, BaseModel node)
        {
            Console.WriteLine("{0} {1}: IsNew={2} IsModified={3} IsDeleted={4}", name, node.Id, node.IsNew, node.IsModified, node.IsDeleted);
        }
    }
}
