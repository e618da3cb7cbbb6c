/*
 * Carries one plain product item of an order: the product, its amount, the item comment and the
 * waiter attached to that item.
 */
using System;

namespace Plugin.App.Models
{
    public class ItemDetail
    {
        public Guid ProductId { get; set; }
        public string ProductName { get; set; }
        public decimal Amount { get; set; }
        public Guid ProductWaiterId { get; set; }
        public string ProductWaiterName { get; set; }
        public string ProductComment { get; set; }
    }
}
