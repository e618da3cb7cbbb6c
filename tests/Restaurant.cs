using System;
using System.IO;
using System.Threading;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.InMemory;

namespace Plugin.Tests
{
    /// <summary>A small restaurant on the in-memory iikoFront, with the plug-in loaded as the host loads it.</summary>
    internal sealed class Restaurant : IDisposable
    {
        /// <summary>
        /// A fresh folder per restaurant, so no test reads another's config file; Dispose deletes
        /// it.
        /// </summary>
        public readonly string Configs = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public readonly InMemoryFront Front;
        public readonly InMemoryFront.User Anna, Boris;
        public readonly EntryPoint Plugin;

        /// <param name="configuration">The inner XML of zanoza_config.xml; none: no file.</param>
        public Restaurant(string configuration = null)
        {
            Directory.CreateDirectory(Configs);
            if (configuration != null)
                File.WriteAllText(Path.Combine(Configs, "zanoza_config.xml"), $"<PluginConfiguration>{configuration}</PluginConfiguration>");

            Front = new InMemoryFront(Configs);
            // Anna is the current user, so every new order and its items get her as waiter.
            Front.CurrentUser = Anna = Front.AddUser("Anna", "1", true, "Waiter");
            Boris = Front.AddUser("Boris", "2", true, "Waiter", "Barman");
            Front.AddUser("Gleb", "3", false, "Waiter");
            // The plug-in's own PIN must belong to a user, since the front throws on a PIN that no
            // user has.
            Front.AddUser("Plugin", new App.Services.GeneralConstantsService().IikoUserPin, false);
            Front.AddProductGroup("Bar", "Latte");
            Front.AddProductGroup("Kitchen", "Borscht");
            // Loaded last, once the users and groups exist, since the plug-in reads the product
            // groups when it starts.
            Plugin = new EntryPoint();
        }

        /// <summary>A new order with a latte and a borscht that the plug-in has seen, both then given to Boris.</summary>
        public (InMemoryFront.Order order, IOrderProductItem latte, IOrderProductItem borscht) GiveNewItemsToBoris()
        {
            var order = Front.OpenNewOrder();
            var latte = Front.AddItem(order, "Latte");
            var borscht = Front.AddItem(order, "Borscht");
            Settle();
            Front.ChangeItemWaiter(order, latte, Boris);
            Front.ChangeItemWaiter(order, borscht, Boris);
            Settle();
            return (order, latte, borscht);
        }

        /// <summary>Waits for the plug-in, which handles an order change a second after it.</summary>
        public static void Settle() => Thread.Sleep(2500);

        public void Dispose()
        {
            Plugin.Dispose();
            Directory.Delete(Configs, true);
        }
    }
}
