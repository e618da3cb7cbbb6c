/*
 * Carries one compound order item as read by GetOrderDetail: its two component products, comment,
 * amount and the waiter attached to that item.
 */
using System;

namespace Plugin.App.Models
{
    public class ItemCompoundDetail
    {
        public Guid PrimaryProductId { get; set; }
        public string PrimaryProductName { get; set; }
        public Guid SecondaryProductId { get; set; }
        public string SecondaryProductName { get; set; }
        public string ProductComment { get; set; }
        public decimal Amount { get; set; }
        public Guid ProductWaiterId { get; set; }
        public string ProductWaiterName { get; set; }
    }
}
