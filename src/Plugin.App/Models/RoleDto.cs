/*
 * A user role with an id, a name and a selection flag.
 */
using System;

namespace Plugin.App.Models
{
    public class RoleDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }
}
