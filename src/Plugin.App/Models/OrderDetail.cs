/*
 * Holds an order's number, id and waiter name, and its items split into plain product items and
 * compound items.
 */
using System;
using System.Collections.Generic;

namespace Plugin.App.Models
{
    public class OrderDetail
    {
        public int OrderNumber { get; set; }
        public Guid OrderId { get; set; }
        public string OrderWaiter { get; set; }
        public List<ItemDetail> ItemDetails { get; set; }
        public List<ItemCompoundDetail> ItemCompoundDetails { get; set; }
    }
}
