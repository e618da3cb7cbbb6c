/*
 * A user with id, name, roles and a selection flag; UserService leaves IsSelected false.
 */
using System;
using System.Collections.Generic;

namespace Plugin.App.Models
{
    public class UserDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<RoleDto> Role { get; set; }
        public bool IsSelected { get; set; }
    }
}
