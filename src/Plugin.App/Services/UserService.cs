/*
 * Reads users and their roles through the operation service and maps each user to a UserDto with a
 * list of RoleDto. Every call queries the operation service again, and each role list is rebuilt
 * from scratch.
 */
using LazyCache;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.App.Interfaces;
using Serilog;

namespace Plugin.App.Services
{
    public class UserService : IUserService
    {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly IAppCache _cache;

        public UserService(ILogger logger, IOperationService operationService, IAppCache cache)
        {
            _logger = logger;
            _cache = cache;
            _operationService = operationService;
        }

        /// <summary>
        /// With IsActive true, the default, only users with an open session are returned; false
        /// returns every user the service reports.
        /// </summary>
        public List<UserDto> GetAllUsers(bool IsActive = true)
        {
            IEnumerable<IUser> users = IsActive ? 
                _operationService.GetUsers().Where(q => q.IsSessionOpen) : 
                _operationService.GetUsers();
            
            return users.Select(user => new UserDto
                {
                    Id = user.Id, 
                    Name = user.Name, 
                    Role = GetUserRoles(user),
                }).ToList();
        }
        public UserDto GetCurrentUser()
        {
            var user = _operationService.GetCurrentUser();
            return new UserDto {Id = user.Id, Name = user.Name, Role = GetUserRoles(user)};
        }
        /// <summary>
        /// Resolves the order's waiter by id, so the result describes the user the order is
        /// assigned to rather than the logged-in user.
        /// </summary>
        public UserDto GetCurrentUser(IOrder order)
        {
            var user = _operationService.GetUserById(order.Waiter.Id);
            return new UserDto {Name = user.Name, Id = user.Id, Role = GetUserRoles(user)};
        }
        public IUser GetUser(Guid id)
        {
            return _operationService.GetUserById(id);
        }
        /// <summary>
        /// Roles are fetched on every call and copied as id and name only, so IsSelected stays
        /// false.
        /// </summary>
        private List<RoleDto> GetUserRoles(IUser user)
        {
            return _operationService.GetUserRoles(user).Select(r =>
                new RoleDto
                {
                    Id = r.Id,
                    Name = r.Name
                }).ToList();
        }
    }
}
