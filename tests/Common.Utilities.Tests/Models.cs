/*
 * Test models for CompareUtils and DataUtils: BaseModel trees nested up to four levels (book,
 * order, line, part) and plain classes without state flags. OrderView and LineRow repeat the names
 * of Order and Line in other shapes, a Lines array and names that differ only in case, to test how
 * the copy helpers match properties.
 */
using System;
using System.Collections.Generic;

namespace Common.Utilities.Tests
{
    // The caller's models: the trees that CompareUtils clones and compares.
    public class Order : BaseModel
    {
        public string Customer { get; set; }
        public List<Line> Lines { get; set; }
        public Address Address { get; set; }
    }

    public class Line : BaseModel
    {
        public string Item { get; set; }
        public decimal Price { get; set; }
        public List<Part> Parts { get; set; }
        /// <summary>
        /// An enum and a TimeSpan, which the tests check survive clones and compares.
        /// </summary>
        public Kind Kind { get; set; }
        public TimeSpan Time { get; set; }
    }

    public enum Kind
    {
        Goods,
        Service,
    }

    public class Part : BaseModel
    {
        public string Code { get; set; }
    }

    public class Address : BaseModel
    {
        public string City { get; set; }
    }

    public class Book : BaseModel
    {
        public List<Order> Orders { get; set; }
    }

    // Same names as Order, with the lines as an array.
    public class OrderView : BaseModel
    {
        public string Customer { get; set; }
        public Line[] Lines { get; set; }
        public Address Address { get; set; }
    }

    // Plain classes for the copy and DataTable calls.
    public class LineRow
    {
        public string ITEM { get; set; }
        public decimal price { get; set; }
        public List<Part> Parts { get; set; }
    }

    public class Label
    {
        public List<string> Words { get; set; }
        public int[] Sizes { get; set; }
        public Kind Kind { get; set; }
        public TimeSpan Time { get; set; }
    }

    public class Item
    {
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a DataTable cell can hold DBNull for it.
        /// </summary>
        public int? Qty { get; set; }
        public decimal Price { get; set; }
    }
}
