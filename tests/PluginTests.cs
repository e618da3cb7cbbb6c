/*
 * Runs the plug-in end to end against an in-memory front. Each test builds a Restaurant, which
 * writes an optional zanoza_config.xml, adds users and the Bar and Kitchen product groups, and
 * loads the plug-in. The test then drives orders through the front and checks waiters and log
 * lines. The plug-in handles order changes asynchronously, so a step that depends on that handling
 * is followed by Restaurant.Settle. The Autofac container reached through PluginContext.Container
 * is shared, and the assembly disables test parallelization so only one restaurant is loaded at a
 * time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Newtonsoft.Json.Linq;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Services;
using ReactiveUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    public class PluginTests
    {
        [Fact]
        public void LoadsWithItsSettingsButtonAndUnloads()
        {
            var restaurant = new Restaurant();
            Assert.Equal(new[] { "Bravinix: Настройка" }, restaurant.Front.PluginsMenu);
            // Restaurant adds two product groups, Bar and Kitchen, and the plug-in reports reading
            // both when it loads.
            Assert.Contains("INFO get 2 products group", restaurant.Front.LogLines);

            // Disposing unloads the plug-in and deletes the temporary config folder, but the front
            // stays readable, so its menu and log can still be checked.
            restaurant.Dispose();
            Assert.Empty(restaurant.Front.PluginsMenu);
            Assert.Equal("INFO Plugin stopped.", restaurant.Front.LogLines.Last());
            Assert.DoesNotContain(restaurant.Front.LogLines, l => l.StartsWith("ERROR"));
        }

        [Fact]
        public void KeepsTheWaiterOfNewItemsOfTheListedCategoriesOnly()
        {
            // The list says BAR while the group is named Bar, and the test still expects the latte
            // to count as listed, so the category match ignores case.
            using (var restaurant = new Restaurant("<CategoryList><string>BAR</string></CategoryList>"))
            {
                var (order, latte, borscht) = restaurant.GiveNewItemsToBoris();

                // The latte is in a listed category, so it goes back to Anna, who added it. The
                // borscht is not listed and keeps Boris.
                Assert.Equal("Anna", latte.Waiter.Name);
                Assert.Equal("Boris", borscht.Waiter.Name);
                // The waiter dialog was opened for the latte alone; it can't open here, and ViewService logs that.
                Assert.Single(restaurant.Front.LogLines, l => l.StartsWith("WARN") && l.Contains("PresentationFramework"));

                // The order's screen shown again: the next change is handled once.
                restaurant.Front.ShowOrderScreen(order);
                // Counting the lines first lets the assertion below look only at what this one
                // change logged.
                var seen = restaurant.Front.LogLines.Count;
                restaurant.Front.AddItem(order, "Latte");
                // The plug-in handles a change about a second after it happens, so it must have
                // run before the log is checked.
                Restaurant.Settle();
                Assert.Single(restaurant.Front.LogLines.Skip(seen), l => l.Contains("после внесения изменений"));
            }
        }

        [Fact]
        public void WithoutConfigurationKeepsTheWaiterOfEveryProductAndLogsNoCheque()
        {
            using (var restaurant = new Restaurant())
            {
                // With no config file the category list is empty, and here every product is then
                // treated as listed.
                var (order, _, borscht) = restaurant.GiveNewItemsToBoris();
                restaurant.Front.PrintServiceCheque(order);
                restaurant.Front.PayAndClose(order);

                Assert.Equal("Anna", borscht.Waiter.Name);
                // Without IsDebug, neither the service cheque nor the payment logs an order dump.
                Assert.DoesNotContain(restaurant.Front.LogLines, l => l.Contains("print order"));
            }
        }

        [Fact]
        public void PrintedItemsKeepTheWaiterTheyAreGiven()
        {
            using (var restaurant = new Restaurant())
            {
                var front = restaurant.Front;
                var order = front.OpenNewOrder();
                var latte = front.AddItem(order, "Latte");
                Restaurant.Settle();
                // Once its service cheque is printed, the item counts as printed, so the plug-in
                // leaves the later waiter change alone.
                front.PrintServiceCheque(order);
                front.ChangeItemWaiter(order, latte, restaurant.Boris);
                Restaurant.Settle();

                Assert.Equal("Boris", latte.Waiter.Name);
            }
        }

        [Fact]
        public void ClosingAnOrderLogsItsDetails()
        {
            using (var restaurant = new Restaurant())
            {
                var front = restaurant.Front;
                var order = front.OpenNewOrder();
                front.AddItem(order, "Latte");
                front.PayAndClose(order);

                // The closed-order line names the order as number 1 with its id, and the JSON
                // detail after the first brace is parsed.
                var closed = front.LogLines.Single(l => l.StartsWith($"INFO [OrderChanged] Order [1:{order.Id}] closed"));
                var detail = JObject.Parse(closed.Substring(closed.IndexOf('{')));
                Assert.Equal(1, (int)detail["OrderNumber"]);
                Assert.Equal("Anna", (string)detail["OrderWaiter"]);
                Assert.Equal("Latte", (string)detail["ItemDetails"][0]["ProductName"]);
            }
        }

        [Fact]
        public void InDebugPrintedChequesLogTheOrder()
        {
            using (var restaurant = new Restaurant("<IsDebug>true</IsDebug>"))
            {
                var front = restaurant.Front;
                var order = front.OpenNewOrder();
                front.AddItem(order, "Latte");
                front.PrintServiceCheque(order);
                front.PayAndClose(order);
                // With no current user, the second order has no waiter, which its dump logs as
                // null.
                front.CurrentUser = null;
                front.PrintServiceCheque(front.OpenNewOrder());

                var lines = front.LogLines.ToList();
                // Each print event logs a header line and then the order as JSON on the next line.
                // Both the service cheque and the cash cheque printed on payment are checked.
                foreach (var cheque in new[] { "ServiceChequePrinted", "CashChequePrinting" })
                    Assert.Contains("\"ProductName\": \"Latte\"", lines[lines.IndexOf($"INFO [\"{cheque}\"] print order 1:") + 1]);
                Assert.Contains("\"OrderWaiter\": null", lines[lines.IndexOf("INFO [\"ServiceChequePrinted\"] print order 2:") + 1]);
            }
        }

        [Fact]
        public void SettingsShowTheCategoryListAndASavedOneTakesEffectAtOnce()
        {
            using (var restaurant = new Restaurant("<CategoryList><string>Bar</string><string>Tea</string></CategoryList>"))
            {
                var container = Sdk.Wpf.PluginContext.Container;
                // The view model is resolved with null for its viewManager and IScreen arguments.
                // After Settle, its CategoryList shows the configured names joined with
                // semicolons.
                var settings = container.Resolve<ConfigurationViewModel>(new NamedParameter("viewManager", null), new TypedParameter(typeof(IScreen), null));
                Restaurant.Settle();
                Assert.Equal("Bar;Tea", settings.CategoryList);

                // The save writes the config file, and the waiter check below shows the new list
                // is used for the next orders without a reload.
                container.Resolve<BaseConfigurationService<PluginConfiguration>>().Save(new PluginConfiguration { CategoryList = new List<string> { "Kitchen" } });
                Assert.Contains("<string>Kitchen</string>", File.ReadAllText(Path.Combine(restaurant.Configs, "zanoza_config.xml")));

                var (_, latte, borscht) = restaurant.GiveNewItemsToBoris();

                // Kitchen is now the only listed category, so the borscht reverts to Anna and the
                // latte keeps Boris.
                Assert.Equal("Boris", latte.Waiter.Name);
                Assert.Equal("Anna", borscht.Waiter.Name);
            }
        }

        [Fact]
        public void TheWaiterChoiceOffersTheUsersOnShiftWithTheirRoles()
        {
            using (new Restaurant())
            {
                // Gleb and the Plugin user are added with false in the flag the test name reads as
                // being on shift, and they are left out of the list.
                var users = Sdk.Wpf.PluginContext.Container.Resolve<IUserService>().GetAllUsers();

                Assert.Equal(new[] { "Anna", "Boris" }, users.Select(u => u.Name));
                Assert.Equal(new[] { "Waiter", "Barman" }, users[1].Role.Select(r => r.Name));
            }
        }
    }
}
