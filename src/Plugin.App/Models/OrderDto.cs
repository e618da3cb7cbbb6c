/*
 * Describes an order by id and number, with its list of positions.
 */
using System;
using System.Collections.Generic;

namespace Plugin.App.Models
{
    public class OrderDto
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public List<PositionDto> Positions { get; set; }
    }
}
