// Stand-in for Resto.Front.Api, the API assembly of iikoFront, which no package registry serves.
// It holds only the types and members that the SelleTor plug-in uses; the host (stubs/FrontHost) sets the services.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IIntegrationService Integration { get; set; }
        public static ILog Log { get; set; }

        /// <summary>What the host does when a plug-in asks to be stopped.</summary>
        public static Action<string> OnShutdown { get; set; }

        public static void Shutdown(string reason) => OnShutdown(reason);
    }

    public interface IFrontPlugin : IDisposable { }

    public interface IOperationService
    {
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);
        IDisposable RegisterExternalOperation(string pluginName, string operationName, Func<(byte[] rpcRequestArray, string code, int version, Guid instanceId), byte[]> operation);
        IOrder GetOrderById(Guid orderId);
        IRestaurant GetHostRestaurant();
        void AddNotificationMessage(string message, string source);
        void AddErrorMessage(string message, string source);
    }

    public interface INotificationService
    {
        IObservable<(IReceiptPrinter, IViewManager)> CafeSessionOpening { get; }
        IObservable<(IReceiptPrinter, IViewManager)> CafeSessionClosing { get; }
        IObservable<(IOrder, Guid, IUser)> OrderStorned { get; }
        IObservable<(IOrder, IUser, IViewManager)> BeforeDeleteOrder { get; }
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IChequeTaskProcessor
    {
        BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { }
    }
}

namespace Resto.Front.Api.Attributes.JetBrains
{
    // The plug-in imports this namespace without using a type of it.
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute { }
}

namespace Resto.Front.Api.Exceptions
{
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public interface IRestaurant
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser { }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderItem> Items { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        string Phone { get; }
        IClient Client { get; }
    }

    public interface IClient
    {
        string Name { get; }
    }

    public interface IOrderItem
    {
        bool Deleted { get; }
    }

    public interface IOrderProductItem : IOrderItem
    {
        IProduct Product { get; }
    }

    public interface IProduct
    {
        string Name { get; }
        string DescriptionForeign { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ShowOkPopup(string title, string message);
        void ShowErrorPopup(string message);
    }

    public interface IReceiptPrinter { }
}

namespace Resto.Front.Api.Data.Print
{
    public class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device
{
    public interface ICashRegisterInfo { }
}

namespace Resto.Front.Api.Data.Device.Results
{
    public class PostResult { }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; set; }
    }

    public class CashRegisterChequeExtensions { }

    public class BeforeDoCheckActionResult
    {
        public List<Document> AfterCheque { get; set; }
    }
}
