/*
 * One order position, given by position id, product id, amount and waiter id.
 */
using System;

namespace Plugin.App.Models
{
    public class PositionDto
    {
        public Guid PositionId { get; set; }
        public Guid ProductId { get; set; }
        public decimal Amount { get; set; }
        public Guid WaiterId { get; set; }
    }
}
