using Plugin.App.Models;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using System;
using System.Collections.Generic;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Looks up employees as UserDto or as the platform's IUser. OrderHandler uses GetUser to turn
    /// a stored waiter id into a user for reassignment.
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Сотрудники
        /// </summary>
        List<UserDto> GetAllUsers(bool IsActive = true);

        /// <summary>
        /// Текущий сотрудник
        /// </summary>
        UserDto GetCurrentUser();

        /// <summary>
        /// Текущий сотрудник
        /// </summary>
        UserDto GetCurrentUser(IOrder order);

        /// <summary>
        /// Получить сорудника по Id и проверить является ли сотрудник акктивным
        /// </summary>
        IUser GetUser(Guid id);
    }
}
