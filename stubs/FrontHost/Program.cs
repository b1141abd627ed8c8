// Stand-in for iikoFront, the point-of-sale program that loads the SelleTor plug-in; no registry serves it.
// It does the host's part only: it gives the plug-in its settings file, a data folder and the API's services,
// creates SelleTorPlugin, prints what iikoFront would show, and takes the cashier's and the kiosk's actions
// as lines on standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using BeOpen.Binaries.ExternalOperations.RPC;
using Get.Front.SelleTor;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace FrontHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var host = new Host(Console.Out, args.Length > 0 ? args[0] : "data", Environment.Exit);
            host.Start();
            string line;
            while ((line = Console.ReadLine()) != null && host.Execute(line)) { }
        }
    }

    public sealed class Host : IOperationService, INotificationService, IIntegrationService, ILog, IViewManager, IDisposable
    {
        private readonly TextWriter _out;
        private readonly string _dataPath;
        private readonly Dictionary<int, Order> _orders = new();
        private readonly List<(string Caption, Action<(IViewManager, IReceiptPrinter)> Callback)> _buttons = new();
        private readonly List<IChequeTaskProcessor> _chequeProcessors = new();
        private readonly List<(string Name, Func<(byte[], string, int, Guid), byte[]> Operation)> _externalOperations = new();
        private readonly Subject<(IReceiptPrinter, IViewManager)> _sessionOpening = new(), _sessionClosing = new();
        private readonly Subject<(IOrder, Guid, IUser)> _orderStorned = new();
        private readonly Subject<(IOrder, IUser, IViewManager)> _beforeDeleteOrder = new();
        private IFrontPlugin _plugin;

        /// <param name="exit">Ends the program with the given code when the plug-in asks to be stopped.</param>
        public Host(TextWriter output, string dataPath, Action<int> exit)
        {
            _out = output;
            _dataPath = Path.GetFullPath(dataPath);
            Directory.CreateDirectory(_dataPath);
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", typeof(SelleTorPlugin).Assembly.Location + ".config");
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
            PluginContext.Log = this;
            PluginContext.OnShutdown = reason => {
                _out.WriteLine($"Shutdown: {reason}");
                exit(1);
            };
        }

        /// <summary>Creates the plug-in, as iikoFront does when it starts.</summary>
        public void Start() => _plugin = new SelleTorPlugin();

        /// <summary>Runs one command line; false when the host is to end.</summary>
        public bool Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.FirstOrDefault())
                {
                    case null:
                        break;
                    case "quit":
                        return false;
                    case "order":
                        Add(new Order { Number = int.Parse(words[1]), ResultSum = ParseSum(words[2]), Items = words.Skip(3).Select(ParseItem).ToList() });
                        break;
                    case "delivery":
                        Add(new DeliveryOrder { Number = int.Parse(words[1]), ResultSum = ParseSum(words[2]), Phone = words[3], Client = new Client(string.Join(' ', words.Skip(4))) });
                        break;
                    case "cheque":
                        Cheque(FindOrder(words[1]));
                        break;
                    case "kiosk":
                        Kiosk(words.Length > 1 ? FindOrder(words[1]) : null);
                        break;
                    case "storno":
                        _orderStorned.OnNext((FindOrder(words[1]), Guid.NewGuid(), null));
                        break;
                    case "delete":
                        _beforeDeleteOrder.OnNext((FindOrder(words[1]), null, this));
                        break;
                    case "open":
                        _sessionOpening.OnNext((null, this));
                        break;
                    case "close":
                        _sessionClosing.OnNext((null, this));
                        break;
                    case "menu":
                        for (int i = 0; i < _buttons.Count; i++)
                            _out.WriteLine($"{i + 1}: {_buttons[i].Caption}");
                        break;
                    case "button":
                        _buttons[int.Parse(words[1]) - 1].Callback((this, null));
                        break;
                    default:
                        _out.WriteLine($"Unknown command '{words[0]}'. Commands: order, delivery, cheque, kiosk, storno, delete, open, close, menu, button, quit");
                        break;
                }
            }
            catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentOutOfRangeException or EntityNotFoundException)
            {
                _out.WriteLine($"Cannot run '{line}': {e.Message}");
            }
            return true;
        }

        private static decimal ParseSum(string sum) => decimal.Parse(sum, CultureInfo.InvariantCulture);

        private static IOrderItem ParseItem(string dish)
        {
            if (dish.Contains('+'))
                return new CompoundItem();
            string[] parts = dish.Split(':', 2);
            return new ProductItem(new Product(parts[0], parts.Length > 1 ? parts[1] : null));
        }

        private void Add(Order order)
        {
            _orders[order.Number] = order;
            _out.WriteLine($"Order #{order.Number} ({order.Id}), sum {order.ResultSum}");
        }

        private Order FindOrder(string number) =>
            _orders.TryGetValue(int.Parse(number), out var order) ? order : throw new EntityNotFoundException($"no order #{number}");

        private void Cheque(Order order)
        {
            _out.WriteLine($"Cheque of order #{order.Number} printed");
            foreach (var processor in _chequeProcessors.ToList())
            {
                var documents = processor.BeforeDoCheckAction(new ChequeTask { OrderId = order.Id }, null, null, this)?.AfterCheque;
                if (documents == null || documents.Count == 0)
                    _out.WriteLine("Nothing added after the cheque");
                else
                    documents.ForEach(document => _out.WriteLine(document.Markup));
            }
        }

        private void Kiosk(Order order)
        {
            var request = new RpcRequest();
            if (order != null)
                request.Params["orderId"] = order.Id.ToString();
            foreach (var operation in _externalOperations.Where(x => x.Name == "GetOrderAdditionalPrintInfoExternal").ToList())
            {
                byte[] response = operation.Operation((Helper.RequestToByteArray(request), "Kiosk", 1, Guid.NewGuid()));
                _out.WriteLine(JsonConvert.SerializeObject(Helper.ByteArrayToResponse(response)));
            }
        }

        private static IDisposable Register<T>(List<T> registrations, T item)
        {
            registrations.Add(item);
            return Disposable.Create(() => registrations.Remove(item));
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback) => Register(_buttons, (caption, callback));

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor) => Register(_chequeProcessors, processor);

        public IDisposable RegisterExternalOperation(string pluginName, string operationName, Func<(byte[] rpcRequestArray, string code, int version, Guid instanceId), byte[]> operation) =>
            Register(_externalOperations, (operationName, operation));

        public IOrder GetOrderById(Guid orderId) =>
            _orders.Values.FirstOrDefault(x => x.Id == orderId) ?? throw new EntityNotFoundException($"no order {orderId}");

        public IRestaurant GetHostRestaurant() => new Restaurant("Франклинс Бургер");

        public void AddNotificationMessage(string message, string source) => _out.WriteLine($"[{source}] Notification: {message}");

        public void AddErrorMessage(string message, string source) => _out.WriteLine($"[{source}] Error: {message}");

        public void ShowOkPopup(string title, string message) => _out.WriteLine($"Popup '{title}': {message}");

        public void ShowErrorPopup(string message) => _out.WriteLine($"Error popup: {message}");

        IObservable<(IReceiptPrinter, IViewManager)> INotificationService.CafeSessionOpening => _sessionOpening;
        IObservable<(IReceiptPrinter, IViewManager)> INotificationService.CafeSessionClosing => _sessionClosing;
        IObservable<(IOrder, Guid, IUser)> INotificationService.OrderStorned => _orderStorned;
        IObservable<(IOrder, IUser, IViewManager)> INotificationService.BeforeDeleteOrder => _beforeDeleteOrder;

        public string GetDataStorageDirectoryPath() => _dataPath;

        public void Info(string message) => Console.Error.WriteLine($"INFO  {message}");

        public void Warn(string message) => Console.Error.WriteLine($"WARN  {message}");

        public void Error(string message) => Console.Error.WriteLine($"ERROR {message}");

        public void Error(string message, Exception exception) => Error($"{message}: {exception}");

        /// <summary>Disposes the plug-in and shows what it still holds of the host.</summary>
        public void Dispose()
        {
            _plugin?.Dispose();
            bool subscribed = _sessionOpening.HasObservers || _sessionClosing.HasObservers || _orderStorned.HasObservers || _beforeDeleteOrder.HasObservers;
            _out.WriteLine($"Plug-in stopped; still held: {_buttons.Count} buttons, {_chequeProcessors.Count} cheque processors, " +
                           $"{_externalOperations.Count} external operations, notifications {(subscribed ? "subscribed" : "released")}");
        }
    }

    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; init; }
        public decimal ResultSum { get; init; }
        public IReadOnlyList<IOrderItem> Items { get; init; } = new List<IOrderItem>();
    }

    public sealed class DeliveryOrder : Order, IDeliveryOrder
    {
        public string Phone { get; init; }
        public IClient Client { get; init; }
    }

    public record Client(string Name) : IClient;

    public record Product(string Name, string DescriptionForeign) : IProduct;

    public record ProductItem(IProduct Product, bool Deleted = false) : IOrderProductItem;

    /// <summary>A dish of halves, such as a pizza of two kinds; it is an order item but no product item.</summary>
    public record CompoundItem(bool Deleted = false) : IOrderItem;

    public record Restaurant(string Name) : IRestaurant;
}
