using System;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Интерфейс сервиса работы с товарами
    /// </summary>
    public interface IProductService
    {
        /// <summary>
        /// Запуск сервиса 
        /// </summary>
        void Start();

        /// <summary>
        /// товар требует добавления в статистику
        /// </summary>
        bool IsAcceptProduct(Guid productId);

        /// <summary>
        /// Остановить сервис
        /// </summary>
        void Stop();
    }
}
