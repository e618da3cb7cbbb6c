/*
 * Backs a window where the user picks a role and then a waiter for one order item, and then
 * reassigns that item's waiter and writes the waiter's name as the item's comment. The constructor
 * runs _loadCommand at once; Load subscribes to SelectUser and SelectUserRole, fills Users and
 * Roles, preselects the order's current user and only then creates the public commands. Selection
 * commands only set the two properties, and the subscriptions rebuild the lists on the view's
 * dispatcher. Continue and Close both end by closing the host view, and Dispose clears the lists
 * and releases everything held in _disposable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows.Threading;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using ReactiveUI;
using Serilog;

namespace Plugin.App.Wpf.ViewModels
{
    public class SelectWaiterViewModel:ReactiveObject, IRoutableViewModel, IDisposable
    {
        /// <summary>
        /// Filled with the selected user's name in ChangeSelectUser to form StatusText.
        /// </summary>
        private const string _statusTextTemplate = "Текущий сотрудник:\r\n{0}";
        /// <summary>
        /// Shown only when Continue catches a ConstraintViolationException; other failures show the
        /// exception's own message.
        /// </summary>
        private const string _warningMessage = "Не удалось добавить комментарий к позиции, проверьте настройки в iikoOffice";

        /// <summary>
        /// Unfiltered list that ChangeSelectUserRole filters from; Users is the displayed list and
        /// is replaced on each selection change.
        /// </summary>
        private List<UserDto> _users;
        /// <summary>
        /// The order's current user, kept at the top of Users whenever it appears there.
        /// </summary>
        private UserDto _currentUser;

        [Reactive] public string LogoUri { get; set; }

        /// <summary>
        /// Owns the commands and subscriptions created here, so Dispose ends all of them together.
        /// </summary>
        private readonly CompositeDisposable _disposable;
        private readonly ILogger _logger;

        private readonly IOperationService _operationService;
        private readonly IUserService _userService;
        private readonly Resto.Front.Api.Data.Security.ICredentials _credentials;

        /// <summary>
        /// Replaced in Continue by a freshly fetched copy of the same order.
        /// </summary>
        private IOrder _order;
        private IOrderRootItem _item;

        [Reactive] public ObservableCollection<UserDto> Users { get; set; }
        [Reactive] public ObservableCollection<RoleDto> Roles { get; set; }
        [Reactive] public UserDto SelectUser { get; set; }
        [Reactive] public RoleDto SelectUserRole { get; set; }

        [Reactive] public string StatusText { get; set; }
        [Reactive] public StatusPanelState StatusState { get; set; }

        public ReactiveCommand<UserDto, Unit> SelectWaiterCommand { get; set; }
        public ReactiveCommand<RoleDto,Unit> SelectRoleCommand { get; set; }
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; set; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; set; }
        private ReactiveCommand<Unit, Unit> _loadCommand { get; set; }

        public SelectWaiterViewModel(ILogger logger, IScreen screen, IUserService userService,
            Resto.Front.Api.Data.Security.ICredentials credentials,
            IOrder order, IOrderRootItem item, IOperationService operationService)
        {
            HostScreen = screen;
            _disposable = new CompositeDisposable();
            _logger = logger;
            _userService = userService;
            _credentials = credentials;
            _order = order;
            _item = item;
            _operationService = operationService;

            // Subscribing to ThrownExceptions before Execute keeps a failure of the command from
            // reaching ReactiveUI's default exception handler.
            _loadCommand = ReactiveCommand.CreateFromObservable(Load).DisposeWith(_disposable);
            _disposable.Add(_loadCommand.ThrownExceptions.Subscribe(ExceptionLogging));

            _loadCommand.Execute().Subscribe();
        }

        private IObservable<Unit> Load()
        {
            return Observable.StartAsync(async () =>
            {
                try
                {
                    // These subscriptions must exist before SelectUser and SelectUserRole are
                    // assigned below, so that those assignments run the change handlers; the
                    // initial null values are filtered out.
                    this.WhenAnyValue(vm => vm.SelectUser)
                        .Where(q => q != null)
                        .Subscribe(ChangeSelectUser)
                        .DisposeWith(_disposable);
                    this.WhenAnyValue(vm => vm.SelectUserRole)
                        .Where(q => q != null)
                        .Subscribe(ChangeSelectUserRole)
                        .DisposeWith(_disposable);
                    
                    _users = _userService.GetAllUsers(true);

                    // If the assembly directory is null, the logo path falls back to being
                    // relative.
                    this.LogoUri = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, @"App\Wpf\Resources\logo.png");

                    Users = new ObservableCollection<UserDto>(_userService.GetAllUsers(true));
                    // Flattens every user's roles, keeps the first role seen per Id and sorts by
                    // name ignoring case; users with roles {1 Waiter} and {1 Waiter, 2 Cashier}
                    // give Cashier, Waiter.
                    Roles = new ObservableCollection<RoleDto>(_users.SelectMany(r => r.Role)
                        .GroupBy(q=>q.Id)
                        .Select(s=>s.FirstOrDefault())
                        .OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase));

                    _currentUser = _userService.GetCurrentUser(_order);

                    // A null current user throws here or on the next line; the catch below logs
                    // it, and none of the commands after this point get created.
                    SelectUser = _currentUser;
                    // Stays null if the current user has no roles, and the Where filter then skips
                    // ChangeSelectUserRole.
                    SelectUserRole = SelectUser.Role.FirstOrDefault();
                    // The handlers run by the assignments above have rebuilt Users, so the current
                    // user is moved to index 0 again; IndexOf of a missing user gives -1 and
                    // nothing moves.
                    var currentUserIndex = Users.IndexOf(Users.FirstOrDefault(q => q.Id == _currentUser.Id));
                    if (currentUserIndex != -1) Users.Move(currentUserIndex, 0);

                    SelectWaiterCommand = ReactiveCommand.CreateFromObservable<UserDto, Unit>(SelectWaiter).DisposeWith(_disposable);
                    SelectRoleCommand = ReactiveCommand.CreateFromObservable<RoleDto, Unit>(SelectRole).DisposeWith(_disposable);
                    ContinueCommand = ReactiveCommand.CreateFromObservable(Continue).DisposeWith(_disposable);
                    CloseCommand = ReactiveCommand.CreateFromObservable(Close).DisposeWith(_disposable);

                    _disposable.Add(ContinueCommand.ThrownExceptions.Subscribe(ExceptionLogging));
                    _disposable.Add(SelectWaiterCommand.ThrownExceptions.Subscribe(ExceptionLogging));
                    _disposable.Add(SelectRoleCommand.ThrownExceptions.Subscribe(ExceptionLogging));
                    _disposable.Add(CloseCommand.ThrownExceptions.Subscribe(ExceptionLogging));
                }
                catch (Exception e)
                {
                    // Swallows the failure so Load completes normally, which means the
                    // ThrownExceptions subscription on _loadCommand never sees errors from this
                    // block.
                    _logger.Warning(e, e.Message);
                }
            });
        }

        /// <summary>
        /// Leaves the order unchanged: only logs that no waiter was set and closes the view.
        /// </summary>
        private IObservable<Unit> Close()
        {
            return Observable.StartAsync(async () =>
            {
                _dispatcher.Invoke(() =>
                {
                    _logger?.Information("[{Number}:{Id}] Для позиции {ProductName} не был добавлен официант, так как пользователь закрыл окно", _order.Number, _order.Id, GetProductName(_item));

                    (HostScreen as AppRouterScreen)?.View.Close();
                });
            });
        }

        /// <summary>
        /// Marks only the user with a matching Id as selected, shows the name in the status panel
        /// and replaces Users with a name-sorted copy, which drops the current-user-first order.
        /// </summary>
        private void ChangeSelectUser(UserDto user)
        {
            _dispatcher.Invoke(() =>
            {
                StatusState = StatusPanelState.Success;
                StatusText = string.Format(_statusTextTemplate, user.Name);
                
                foreach (var allUsersUser in Users)
                {
                    allUsersUser.IsSelected = allUsersUser.Id == user.Id;
                }

                Users = new ObservableCollection<UserDto>(Users.OrderBy(q => q.Name));
            });
        }
        /// <summary>
        /// Flags the chosen role, re-sorts Roles and rebuilds Users from _users limited to that
        /// role, using new UserDto copies so the objects in _users are not marked. For role Id 2,
        /// only users holding role 2 stay; if the current user lacks it, the index is -1 and
        /// nothing moves.
        /// </summary>
        private void ChangeSelectUserRole(RoleDto role)
        {
            _dispatcher.Invoke(() =>
            {
                foreach (var allUserRole in Roles)
                {
                    allUserRole.IsSelected = allUserRole.Id == role.Id;
                }

                Roles = new ObservableCollection<RoleDto>(Roles.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase));

                Users = new ObservableCollection<UserDto>(_users.Where(q => q.Role.Any(r => r.Id == role.Id))
                    .Select(u=>new UserDto(){ Name = u.Name, Id = u.Id, Role = u.Role, IsSelected =  u.Id == SelectUser.Id})
                    .OrderBy(q => q.Name));

                var currentUserIndex = Users.IndexOf(Users.FirstOrDefault(q => q.Id == _currentUser.Id));
                if (currentUserIndex!=-1) Users.Move(currentUserIndex, 0);
            });

        }

        /// <summary>
        /// Reads _order.Number, so it logs the order as it stands at that moment, including after
        /// Continue refreshes it.
        /// </summary>
        private void ExceptionLogging(Exception ex)
        {
            _logger.Warning(ex, "Order: {orderNum} \r\nExecution exception: {e}", _order.Number, ex.Message);
        }
        /// <summary>
        /// Compound items join both component names with ";", and a missing component becomes an
        /// empty part, for example "Soup;". A null or other item yields null.
        /// </summary>
        private string GetProductName(IOrderRootItem item)
        {
            switch (item)
            {
                case IOrderProductItem productItem:
                    return productItem.Product.Name;
                case IOrderCompoundItem compoundItem:
                    return string.Join(";", compoundItem.PrimaryComponent?.Product.Name, compoundItem.SecondaryComponent?.Product.Name);
                default: return null;
            }
        }

        /// <summary>
        /// With no selected user, it only closes the view. Otherwise the order is fetched again by
        /// Id, and the waiter is changed and submitted only if the selected Id differs from the
        /// item's current waiter. The order is then fetched again and a second session sets the
        /// comment, so the comment edit starts from the state after the waiter change. Casting
        /// _item to IOrderCookingItem throws for other item kinds, and the general catch handles
        /// that.
        /// </summary>
        private IObservable<Unit> Continue()
        {
            return Observable.StartAsync(async () =>
            {
                _dispatcher.Invoke(() =>
                {
                    if (SelectUser != null)
                    {
                        try
                        {
                            _order = _operationService.GetOrderById(_order.Id);
                            // Used only for the product name in the log; the edits below use the
                            // original _item.
                            var orderItem = _order.Items.FirstOrDefault(q => q.Id == _item.Id);

                            var session = _operationService.CreateEditSession();

                            if (SelectUser.Id != _item.Waiter.Id)
                            {
                                session.ChangeOrderItemWaiter(_order, _item, _userService.GetUser(SelectUser.Id));
                                _operationService.SubmitChanges(_credentials, session);
                                _logger.Information($"[{_order.Number}:{_order.Id}] К блюду [{GetProductName(orderItem)}] был присвоен официант: {SelectUser.Name}");
                            }
                            else
                            {
                                _logger.Information($"[{_order.Number}:{_order.Id}] К блюду [{GetProductName(orderItem)}] был присвоин текущий официант: {_item.Waiter.Name}");
                            }


                            _order = _operationService.GetOrderById(_order.Id);
                            session = _operationService.CreateEditSession();


                            session.ChangeOrderItemComment(SelectUser.Name, _order, (IOrderCookingItem)_item);
                            _operationService.SubmitChanges(_credentials, session);
                        }
                        catch (ConstraintViolationException exc)
                        {
                            // Shows a warning for two minutes; after either catch the view still
                            // closes.
                            _operationService.AddWarningMessage(_warningMessage, "iiko-zanoza", TimeSpan.FromMinutes(2));
                            _logger.Warning(exc, "При поптке изменить пользователя позиции {PositionName} в заказе {Number} произошел сбой:\r\n {exMessage}", GetProductName(_item), _order.Number, exc.Message);
                        }
                        catch (Exception exc)
                        {
                            _operationService.AddWarningMessage(exc.Message, "iiko-zanoza", TimeSpan.FromMinutes(2));
                            _logger.Warning(exc, "При поптке изменить пользователя позиции {PositionName} в заказе {Number} произошел сбой:\r\n {exMessage}", GetProductName(_item), _order.Number, exc.Message);
                        }
                    }

                    (HostScreen as AppRouterScreen)?.View.Close();
                });
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Only sets SelectUser; the subscription made in Load does the list and status updates.
        /// </summary>
        private IObservable<Unit> SelectWaiter(UserDto user)
        {
            return Observable.StartAsync(async () => { SelectUser = user; }, RxApp.MainThreadScheduler);
        }

        private IObservable<Unit> SelectRole(RoleDto role)
        {
            return Observable.StartAsync(async () => { SelectUserRole = role; }, RxApp.MainThreadScheduler);
        }

        // Reference to IScreen that owns the routable view model.
        public IScreen HostScreen { get; set; }
        /// <summary>
        /// Every Invoke call here needs HostScreen to be an AppRouterScreen with a view; otherwise
        /// this is null and the calls throw.
        /// </summary>
        private Dispatcher _dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;

        public string UrlPathSegment { get; set; }

        /// <summary>
        /// Clears the bound collections on the view's thread before disposing the commands and
        /// subscriptions.
        /// </summary>
        public void Dispose()
        {
            _dispatcher.Invoke(() =>
            {
                Users?.Clear();
                Roles?.Clear();
            });

            _disposable?.Dispose();
        }
    }
}
