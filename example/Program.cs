// Example: iikoFront's part, done with the in-memory host of stubs/Resto.Front.Api. It sets up a small restaurant,
// loads the plug-in and carries out a cashier's commands read line by line from standard input.
using System;
using System.Linq;
using System.Threading;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.InMemory;

internal static class Program
{
    private const string Help = "new | add PRODUCT | waiter ITEM-NUMBER USER | service | pay | button CAPTION | leave";

    private static void Main(string[] args)
    {
        // The first command-line argument, if given, names the folder handed to the host; without
        // one the folder is "configs".
        var front = new InMemoryFront(args.Length > 0 ? args[0] : "configs");
        // Anna becomes the current user, and the other users are only registered alongside her.
        front.CurrentUser = front.AddUser("Anna", "1111", true, "Waiter");
        front.AddUser("Boris", "2222", true, "Waiter");
        front.AddUser("Vera", "3333", true, "Barman", "Waiter");
        front.AddUser("Gleb", "4444", false, "Waiter");
        // The plug-in's own constants service supplies this user's PIN, so the host and the
        // plug-in always use the same value.
        front.AddUser("Plugin", new Plugin.App.Services.GeneralConstantsService().IikoUserPin, false, "System");
        front.AddProductGroup("Bar", "Espresso", "Latte", "Tea");
        front.AddProductGroup("Kitchen", "Borscht", "Dumplings");
        front.AddProductGroup("Desserts", "Cheesecake");

        InMemoryFront.Order order = null;
        // The plug-in stays loaded for the whole command loop and is disposed once standard input
        // ends.
        using (new Plugin.EntryPoint())
        {
            Console.WriteLine($"Plug-in loaded; plug-ins menu: {string.Join(", ", front.PluginsMenu)}");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // The line is split only at the first space, so "waiter 2 Boris" gives the command
                // "waiter" and the argument "2 Boris". A blank line gives an empty command, which
                // is skipped below.
                var words = line.Trim().Split(new[] { ' ' }, 2);
                var command = words[0];
                var argument = words.Length > 1 ? words[1].Trim() : string.Empty;
                if (command.Length == 0)
                    continue;
                Console.WriteLine($"> {line}");

                // These four commands act on the current order, so they are refused until 'new'
                // has opened one; 'button', 'leave' and unknown commands need no order.
                if (order == null && new[] { "add", "waiter", "service", "pay" }.Contains(command))
                {
                    Console.WriteLine("No order is open: 'new' opens one");
                    continue;
                }

                switch (command)
                {
                    // Commands that end with continue skip the wait and the order printout below,
                    // which only follow the commands that change the order.
                    case "new":
                        order = front.OpenNewOrder();
                        Console.WriteLine($"Order {order.Number} is open, waiter {order.Waiter.Name}");
                        continue;
                    case "add":
                        if (front.AddItem(order, argument) == null)
                        {
                            Console.WriteLine($"No product is named '{argument}'");
                            continue;
                        }
                        break;
                    case "waiter":
                        var parts = argument.Split(new[] { ' ' }, 2);
                        // Item numbers are 1-based, as printed after each change, so "2" selects
                        // index 1. Text that is not a number gives -1, and ElementAtOrDefault
                        // returns null for an index out of range, so both cases are reported as a
                        // missing item.
                        var item = order.Items.ElementAtOrDefault(int.TryParse(parts[0], out var number) ? number - 1 : -1);
                        // Users are matched by exact name, and no user matches when the argument
                        // holds only an item number.
                        var user = front.GetUsers().FirstOrDefault(u => parts.Length > 1 && u.Name == parts[1]);
                        if (item == null || user == null)
                        {
                            Console.WriteLine("No such item or user: waiter ITEM-NUMBER USER");
                            continue;
                        }
                        front.ChangeItemWaiter(order, item, user);
                        break;
                    case "service":
                        front.PrintServiceCheque(order);
                        break;
                    case "pay":
                        front.PayAndClose(order);
                        break;
                    case "button":
                        if (!front.PressPluginsMenuButton(argument))
                            Console.WriteLine($"No button '{argument}' in the plug-ins menu: {string.Join(", ", front.PluginsMenu)}");
                        continue;
                    case "leave":
                        front.LeaveOrderScreen();
                        // Leaving the screen drops the order reference, so order commands need a
                        // fresh 'new' afterwards.
                        order = null;
                        continue;
                    default:
                        Console.WriteLine($"Unknown command '{command}': {Help}");
                        continue;
                }

                // The plug-in handles an order change one second after the last one.
                Thread.Sleep(2500);
                // Items are numbered from 1 here so that these numbers can be typed straight into
                // 'waiter'.
                Console.WriteLine($"Order {order.Number}, {order.Status}: " +
                    string.Join(", ", order.Items.Cast<IOrderProductItem>().Select((i, n) => $"{n + 1}. {i.Product.Name} ({i.Waiter.Name}, {i.Status})")));
            }
        }
    }
}
